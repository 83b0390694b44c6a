/*
 * Reports port statuses for one device in the simulated topology while a read transaction is held.
 * The device is found by matching the reference's IP to any interface that has an address. Every
 * port with a single port name is reported as PortStatus(true, true). An IP that matches no device
 * yields an empty dictionary rather than an error.
 */
namespace DorroZa.Simulator.SimulatedServices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using DorroZa.Common;
    using DorroZa.Services;
    using DorroZa.Services.TaldeVik;
    using DorroZa.Simulator.Models;

    public class SimulatedPortsService : IPortsService
    {
        private readonly ISimulatorApplication m_simulatorApplication;

        public SimulatedPortsService(ISimulatorApplication simulatorApplication)
        {
            if (simulatorApplication == null) { throw new ArgumentNullException("simulatorApplication"); }

            m_simulatorApplication = simulatorApplication;
        }

        public IDictionary<SingleTaldeVikPortName, PortStatus> GetPortStatuses(IDeviceReference deviceReference, CancellationToken cancellationToken)
        {
            using (m_simulatorApplication.BeginReadTransaction())
            {
                // Interfaces without an address are skipped. If several devices share the IP, the
                // first one found is used.
                var device = m_simulatorApplication.Topology.Devices.FirstOrDefault(d => d.Interfaces.Any(i => i.Address != null && i.Address.IpAddress.Equals(deviceReference.IpAddress)));

                if (device == null)
                {
                    return new Dictionary<SingleTaldeVikPortName, PortStatus>();
                }

                // ToDictionary throws if two of these ports carry equal names.
                return device.Ports.Where(p => p.PortName is SingleTaldeVikPortName).ToDictionary(p => (SingleTaldeVikPortName)(p.PortName), p => new PortStatus(true, true));
            }
        }
    }
}
