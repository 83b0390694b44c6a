/*
 * Builds a simulated forwarding-database scan for one device by pairing every port of the device
 * with the address seen on its far side. Those addresses come first from the topology's
 * device-to-device links, then from the device's links to the DorroZa host; ports on neither get
 * no address. Each pair becomes an entry whose connection mode follows from that address. Two
 * static counters, shared by all instances and threads, inject failures: every tenth Scan throws,
 * and every tenth IsLldpEnabled call reports false.
 */
namespace DorroZa.Simulator.SimulatedServices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using DorroZa.Common;
    using DorroZa.Services;
    using DorroZa.Services.TaldeVik.Fdb;
    using DorroZa.Simulator.Models;
    using Port = DorroZa.Simulator.Models.Port;

    public class SimulatedScanningService : IScanningService
    {
        private readonly ISimulatorApplication m_simulatorApplication;

        private static int s_resultsReliabilityCount;
        /// <summary>
        /// With a count of 10, calls 10, 20, 30 and so on fail. Interlocked.Increment gives each
        /// concurrent call its own number.
        /// </summary>
        private const int ResultsUnreliableAtCount = 10;
        private static int s_lldpEnabledSimulationCount;
        private const int LldpIsDisabledAtCount = 10;

        public SimulatedScanningService(ISimulatorApplication simulatorApplication)
        {
            if (simulatorApplication == null) { throw new ArgumentNullException("simulatorApplication"); }

            m_simulatorApplication = simulatorApplication;
        }

        public ForwardingDatabaseDeviceInfo Scan(IDeviceReference deviceReference, CancellationToken cancellationToken)
        {
            // The failure check runs before the device lookup, so a failing call still advances
            // the counter. When it throws, the using block disposes the transaction.
            using (m_simulatorApplication.BeginReadTransaction())
            {
                // simulate an unreliability in scanning now and again...
                if (Interlocked.Increment(ref s_resultsReliabilityCount) % ResultsUnreliableAtCount == 0) { throw new Exception("Unreliability simulated..."); }

                // Single throws if no device, or more than one, has an interface with the
                // requested IP.
                var device = m_simulatorApplication.Topology.Devices.Single(d => d.Interfaces.Any(i => i.Address != null && object.Equals(i.Address.IpAddress, deviceReference.IpAddress)));

                // Add throws on a repeated key. A port that appears in two connections, or in both
                // a device link and a DorroZa link, therefore makes Scan fail.
                var localPortsToOtherPorts = new Dictionary<Port, MacAddressWildcard>();

                // First, connections to other access points...
                foreach (var connection in m_simulatorApplication.Topology.PhysicalNetwork.Connections.Where(c => c.LeftDevice.Id == device.Id || c.RightDevice.Id == device.Id))
                {
                    // Whichever end of the link belongs to this device is the local port. The
                    // other end's LLDP port id becomes the learned address.
                    var localPort = connection.LeftDevice.Id == device.Id ? connection.LeftPort : connection.RightPort;
                    var otherPort = connection.LeftDevice.Id == device.Id ? connection.RightPort : connection.LeftPort;
                    localPortsToOtherPorts.Add(localPort, new MacAddressWildcard(otherPort.LldpPortId.Value));
                }

                // Next, connections to DorroZa...
                foreach (var dorroZaConnection in m_simulatorApplication.Topology.PhysicalNetwork.DorroZaConnections.Where(c => c.Device.Id == device.Id))
                {
                    // Every DorroZa link reports the MAC of the DorroZa host's first interface.
                    localPortsToOtherPorts.Add(dorroZaConnection.Port, new MacAddressWildcard(m_simulatorApplication.Topology.DorroZaHost.Interfaces.First().Mac));
                }

                // Finally, add unconnected ports...
                foreach (var unconnectedPort in device.Ports.Where(p => !localPortsToOtherPorts.ContainsKey(p)))
                {
                    // A null value marks a port with no learned address; it later yields an empty
                    // address list and NonConnected.
                    localPortsToOtherPorts.Add(unconnectedPort, null);
                }

                // IfIndex is the port Id plus 4095, so port Id 1 becomes 4096 and port Id 5
                // becomes 4100.
                return new ForwardingDatabaseDeviceInfo()
                {
                    Entries = localPortsToOtherPorts.Select(kvp => new ForwardingDatabaseDeviceInfo.FdbPortDetail()
                    {
                        IfIndex = (uint)(kvp.Key.Id + 4096 - 1),
                        FdbAddresses = kvp.Value != null ? new List<MacAddressWildcard>() { kvp.Value } : new List<MacAddressWildcard>(),
                        ConnectionMode = FigureOutConnectionMode(kvp.Value)
                    }).ToList()
                };
            }
        }

        /// <summary>
        /// The mode is NonConnected when there is no address, Access when the address's OUI part
        /// equals the fixed prefix below, and Trunk otherwise. Links to other devices are therefore
        /// Trunk unless their address carries that prefix.
        /// </summary>
        private ConnectionMode FigureOutConnectionMode(MacAddressWildcard otherPortMac)
        {
            if (otherPortMac == null)
            {
                return ConnectionMode.NonConnected;
            }
            else if (otherPortMac.OuiAddress == new MacAddress("00:07:7C:00:00:00")) // DorroZa MAC address
            {
                return ConnectionMode.Access;
            }
            else
            {
                return ConnectionMode.Trunk;
            }
        }

        public bool IsLldpEnabled(IDeviceReference deviceReference, CancellationToken cancellationToken)
        {
            // The device reference is not consulted; only the shared call count decides the
            // answer.
            return Interlocked.Increment(ref s_lldpEnabledSimulationCount) % LldpIsDisabledAtCount != 0;
        }
    }
}
