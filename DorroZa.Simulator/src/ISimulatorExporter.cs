/*
 * Contract for exporting a network, with the selected host address and host interface descriptors,
 * to a target path.
 */
using System.Collections.Generic;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Simulator
{
    public interface ISimulatorExporter
    {
        void Export(INetwork network, CidrAddress selectedHostInterface, IEnumerable<InterfaceDescriptor> hostInterfaceDescriptors, string targetPath);
    }
}
