/*
 * Applies basic setup to a device in the in-memory simulator topology rather than a real device.
 * It finds the device by an interface whose address matches the reference's IP, then overwrites
 * that interface's address and the device's hostname, location and default gateway inside a write
 * transaction. The work finishes synchronously, so an already completed task is returned.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Common;
using DorroZa.Services;
using DorroZa.Services.Fenbeza;
using DorroZa.Simulator.Models;

namespace DorroZa.Simulator.SimulatedServices
{
    public class SimulatedFenbezaBasicSetupService : IBasicSetupService
    {
        private readonly ISimulatorApplication m_simulatorApplication;

        public SimulatedFenbezaBasicSetupService(ISimulatorApplication simulatorApplication)
        {
            if (simulatorApplication == null)
            {
                throw new ArgumentNullException(nameof(simulatorApplication));
            }
            m_simulatorApplication = simulatorApplication;
        }

        public Task Set(IDeviceReference deviceRef, CidrAddress newAddress, string hostname, string location, IPAddress defaultGateway, CancellationToken cancellationToken)
        {
            using (m_simulatorApplication.BeginWriteTransaction())
            {
                // First throws if no device has an interface with this IP address; the same match
                // is repeated on the next line to pick the interface itself.
                var device = m_simulatorApplication.Topology.Devices.First(d => d.Interfaces.Any(@if => Equals(@if.Address.IpAddress, deviceRef.IpAddress)));
                device.Interfaces.First(@if => Equals(@if.Address.IpAddress, deviceRef.IpAddress)).Address = newAddress;
                device.Hostname = hostname;
                device.Location = location;
                device.DefaultGateway = defaultGateway;
            }

            return Task.CompletedTask;
        }
    }
}
