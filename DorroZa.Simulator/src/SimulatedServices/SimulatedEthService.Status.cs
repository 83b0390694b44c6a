/*
 * Combines the device's configuration from GetConfiguration with link states read from the
 * simulated topology under a read transaction, keyed by port name.
 */
using System.IO;
using System.Linq;
using DorroZa.Common;
using DorroZa.Services;
using DorroZa.Services.TaldeVik.Eth;

namespace DorroZa.Simulator.SimulatedServices
{
    public partial class SimulatedEthService
    {
        /// <summary>
        /// The configuration of GetConfiguration plus a link state per listed port: up when its
        /// connection is up or the port links to the host.
        /// </summary>
        public Status GetStatus(IDeviceReference deviceReference)
        {
            // Fetched before the read transaction is opened, so it is not read inside the same
            // transaction as the link states.
            var configuration = GetConfiguration(deviceReference);

            using (m_simulatorApplication.BeginReadTransaction())
            {
                var device = m_simulatorApplication.Topology.Devices.FirstOrDefault(d => d.Interfaces.Any(i => i.Address != null && object.Equals(i.Address.IpAddress, deviceReference.IpAddress)));
                // A reference whose address no simulated device owns fails with IOException.
                if (device == null) { throw new IOException(string.Format("No device with IP address {0} found.", deviceReference.IpAddress)); }

                var hostPorts = m_simulatorApplication.Topology.PhysicalNetwork.DorroZaConnections.Select(c => c.Port).ToList();

                return new Status
                {
                    Configuration = configuration,
                    PortStatuses = device.Ports
                        .Where(p => configuration.Ports.Any(c => Equals(c.PortName, p.PortName)))
                        .ToDictionary(p => (SingleTaldeVikPortName)p.PortName, p => new DorroZa.Services.TaldeVik.Eth.PortStatus { IsLinkUp = (p.Connection?.Up ?? false) || hostPorts.Contains(p) })
                };
            }
        }
    }
}
