/*
 * Contract for resetting or reloading the simulated network and single devices, and for scoping
 * Topology access in read or write transactions that end on disposal.
 */
using System;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Simulator.Models;

namespace DorroZa.Simulator
{
    public interface ISimulatorApplication
    {
        void FactoryResetNetwork();
        void ReloadNetwork();
        string TopologyDefinitionFile { get; set; }
        void FactoryResetDevice(Device device);

        IDisposable BeginReadTransaction();

        IDisposable BeginWriteTransaction();
        Topology Topology { get; }
    }
}
