/*
 * Maps Ethernet port settings between the service-layer configuration types and the simulator's
 * topology model. GetConfiguration reads under a read transaction and converts each simulated
 * Ethernet port, using FromSimulation to translate its ingress and egress limits. SetConfiguration
 * writes under a write transaction, finds ports by name and stores limits converted back by
 * ToSimulation. Both methods pick the first device with an interface whose address equals the
 * reference's IP, and throw IOException if there is none.
 */
using System;
using System.IO;
using System.Linq;
using DorroZa.Services;
using DorroZa.Services.TaldeVik.Eth;
using DorroZa.Simulator.Models;

namespace DorroZa.Simulator.SimulatedServices
{
    public partial class SimulatedEthService
        : DorroZa.Services.TaldeVik.Eth.IService
    {
        private readonly ISimulatorApplication m_simulatorApplication;

        public SimulatedEthService(
            ISimulatorApplication simulatorApplication
        )
        {
            if (simulatorApplication == null) { throw new ArgumentNullException(nameof(simulatorApplication)); }

            m_simulatorApplication = simulatorApplication;
        }

        public Configuration GetConfiguration(IDeviceReference deviceReference)
        {
            using (m_simulatorApplication.BeginReadTransaction())
            {
                // object.Equals accepts a null IP on either side, and interfaces without an
                // address are skipped before the comparison.
                var device = m_simulatorApplication.Topology.Devices.FirstOrDefault(d => d.Interfaces.Any(i => i.Address != null && object.Equals(i.Address.IpAddress, deviceReference.IpAddress)));
                if (device == null) { throw new IOException(string.Format("No device with IP address {0} found.", deviceReference.IpAddress)); }

                return new Configuration
                {
                    Ports =
                        device.Ports
                        .Where(p => p.Type == DorroZa.Common.PortType.Ethernet)
                        .Select(p => new PortConfiguration((DorroZa.Common.SingleTaldeVikPortName)p.PortName, p.Speed, "10/100TX", FromSimulation(p.IngressLimit), FromSimulation(p.EgressLimit), (DorroZa.Common.SingleTaldeVikPortName)p.AggregatingPort?.Name, true))
                        .ToList()
                };
            }
        }

        /// <summary>
        /// Enum values pass between the two model families by member name, using ToString and then
        /// Enum.Parse. A name that exists in the simulator enum but not in the service enum throws
        /// ArgumentException. A missing limit stays null.
        /// </summary>
        private IngressPortSpeedLimit FromSimulation(DorroZa.Simulator.Models.IngressLimit limit)
        {
            if (limit == null) { return null; }

            return new IngressPortSpeedLimit
            {
                PacketMatch = (DorroZa.Services.TaldeVik.Eth.IngressPacketMatch)Enum.Parse(typeof(DorroZa.Services.TaldeVik.Eth.IngressPacketMatch), limit.PacketMatch.ToString()),
                Speed = limit.Speed,
                Unit = (DorroZa.Services.TaldeVik.Eth.PortSpeedLimitUnit)Enum.Parse(typeof(DorroZa.Services.TaldeVik.Eth.PortSpeedLimitUnit), limit.Unit.ToString()),
            };
        }

        private PortSpeedLimit FromSimulation(DorroZa.Simulator.Models.EgressLimit limit)
        {
            if (limit == null) { return null; }

            return new PortSpeedLimit
            {
                Speed = limit.Speed,
                Unit = (DorroZa.Services.TaldeVik.Eth.PortSpeedLimitUnit)Enum.Parse(typeof(DorroZa.Services.TaldeVik.Eth.PortSpeedLimitUnit), limit.Unit.ToString()),
            };
        }

        public void SetConfiguration(IDeviceReference deviceReference, Configuration configuration)
        {
            using (m_simulatorApplication.BeginWriteTransaction())
            {
                var device = m_simulatorApplication.Topology.Devices.FirstOrDefault(d => d.Interfaces.Any(i => i.Address != null && object.Equals(i.Address.IpAddress, deviceReference.IpAddress)));
                if (device == null) { throw new IOException(string.Format("No device with IP address {0} found.", deviceReference.IpAddress)); }

                // Ports that are not in configuration.Ports keep their current speed and limits.
                // The port lookup here is not restricted to Ethernet ports.
                foreach (var configuredPort in configuration.Ports)
                {
                    // Single throws InvalidOperationException when no port, or more than one, has
                    // the configured name.
                    var devicePort = device.Ports.Single(p => object.Equals(p.PortName, configuredPort.PortName));
                    devicePort.Speed = configuredPort.Speed;
                    devicePort.IngressLimit = ToSimulation(configuredPort.IngressLimit);
                    devicePort.EgressLimit = ToSimulation(configuredPort.EgressLimit);
                }
            }
        }

        /// <summary>
        /// Mirror of FromSimulation: names are parsed into the simulator enums, and a null limit
        /// clears the port's limit when it is assigned.
        /// </summary>
        private DorroZa.Simulator.Models.IngressLimit ToSimulation(IngressPortSpeedLimit limit)
        {
            if (limit == null) { return null; }

            return new DorroZa.Simulator.Models.IngressLimit
            {
                PacketMatch = (DorroZa.Simulator.Models.IngressPacketMatch)Enum.Parse(typeof(DorroZa.Simulator.Models.IngressPacketMatch), limit.PacketMatch.ToString()),
                Speed = limit.Speed,
                Unit = (DorroZa.Simulator.Models.PortSpeedLimitUnit)Enum.Parse(typeof(DorroZa.Simulator.Models.PortSpeedLimitUnit), limit.Unit.ToString()),
            };
        }

        private DorroZa.Simulator.Models.EgressLimit ToSimulation(PortSpeedLimit limit)
        {
            if (limit == null) { return null; }

            return new DorroZa.Simulator.Models.EgressLimit
            {
                Speed = limit.Speed,
                Unit = (DorroZa.Simulator.Models.PortSpeedLimitUnit)Enum.Parse(typeof(DorroZa.Simulator.Models.PortSpeedLimitUnit), limit.Unit.ToString()),
            };
        }
    }
}
