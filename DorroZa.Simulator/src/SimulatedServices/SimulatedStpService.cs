/*
 * Shows and updates RSTP settings on a simulated device. Whether RSTP is on is shown by presence:
 * a non-null Rstp on the device means the bridge is enabled, and a non-null Rstp on a port means
 * that port takes part. GetStatus converts this state through the two ToServiceObject overloads
 * under a read transaction. SetConfiguration rebuilds it under a write transaction. Both throw
 * IOException when no interface has the requested IP.
 */
using System;
using System.IO;
using System.Linq;
using DorroZa.Services;
using DorroZa.Services.TaldeVik.Stp;
using DorroZa.Simulator.Models;

namespace DorroZa.Simulator.SimulatedServices
{
    public class SimulatedStpService
        : DorroZa.Services.TaldeVik.Stp.IService
    {
        private readonly ISimulatorApplication m_simulatorApplication;

        public SimulatedStpService(
            ISimulatorApplication simulatorApplication
        )
        {
            if (simulatorApplication == null) { throw new ArgumentNullException(nameof(simulatorApplication)); }

            m_simulatorApplication = simulatorApplication;
        }

        public Status GetStatus(IDeviceReference deviceReference)
        {
            using (m_simulatorApplication.BeginReadTransaction())
            {
                var device = m_simulatorApplication.Topology.Devices.FirstOrDefault(
                    d => d.Interfaces.Any(
                        i => i.Address != null 
                        && object.Equals(i.Address.IpAddress,deviceReference.IpAddress)));

                if (device == null) { throw new IOException(string.Format("No device with IP address {0} found.", deviceReference.IpAddress)); }

                return new Status
                {
                    Configuration = ToServiceObject(device),
                    AvailablePorts =
                        device.Ports.Select(p => new DorroZa.Services.TaldeVik.Stp.Port
                        {
                            Name = (DorroZa.Common.SingleTaldeVikPortName)p.PortName
                        })
                        .ToList()
                };
            }
        }

        /// <summary>
        /// Enabled is set to true because this point is reached only when the device's Rstp is not
        /// null. Each port goes through the port overload, chosen by the element type of the method
        /// group.
        /// </summary>
        private Configuration ToServiceObject(Device device)
        {
            if (device.Rstp == null) { return null; }

            return new Configuration
            {
                Enabled = true,
                BridgePriority = device.Rstp.BridgePriority,
                Ports = device.Ports.Select(ToServiceObject).ToArray()
            };
        }

        /// <summary>
        /// A port without Rstp maps to enable false and, with no Rstp to read, to adminEdge false.
        /// </summary>
        private PortConfiguration ToServiceObject(DorroZa.Simulator.Models.Port port)
        {
            return new PortConfiguration(
                portName: (DorroZa.Common.SingleTaldeVikPortName)port.PortName,
                enable: port.Rstp != null,
                adminEdge: port.Rstp?.AdminEdge ?? false);
        }

        public void SetConfiguration(IDeviceReference deviceReference, Configuration configuration)
        {
            using (m_simulatorApplication.BeginWriteTransaction())
            {
                var device = m_simulatorApplication.Topology.Devices.FirstOrDefault(d => d.Interfaces.Any(i => i.Address != null && object.Equals(i.Address.IpAddress, deviceReference.IpAddress)));
                if (device == null) { throw new IOException(string.Format("No device with IP address {0} found.", deviceReference.IpAddress)); }

                // A null or disabled configuration clears RSTP from the device and from every
                // port, then returns without reading configuration.Ports.
                if (configuration == null || !configuration.Enabled)
                {
                    device.Rstp = null;
                    foreach (var port in device.Ports.Where(p => p.Rstp != null))
                    {
                        port.Rstp = null;
                    }
                    return;
                }

                // A new Rstp object replaces the previous one and holds the configured
                // BridgePriority.
                device.Rstp =
                    new DorroZa.Simulator.Models.Rstp
                    {
                        BridgePriority = configuration.BridgePriority
                    };

                // Ports that are not listed keep their previous Rstp. Single throws when a listed
                // name matches no port or several ports. For example, a listed port with Enabled
                // false gets Rstp null, and one with Enabled true and AdminEdge true gets a new
                // RstpPortConfiguration with AdminEdge true.
                foreach (var portConfig in configuration.Ports)
                {
                    var port = device.Ports.Single(p => object.Equals(p.PortName, portConfig.PortName));
                    port.Rstp = portConfig.Enabled
                              ? new RstpPortConfiguration
                                {
                                    AdminEdge = portConfig.AdminEdge
                                }
                              : null;
                }
            }
        }
    }
}
