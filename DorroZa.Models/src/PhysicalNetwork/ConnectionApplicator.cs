using System;
using System.Linq;
using System.Collections.Generic;

namespace DorroZa.Models.PhysicalNetwork
{
    public class ConnectionApplicator : IConnectionApplicator
    {
        /// <summary>
        /// Aligns port links with the neighbour-discovery data, keyed by reporting device; devices
        /// that are not keys are changed only when they are on the far end of a reported link.
        /// </summary>
        public void ApplyConnectionsOnNetwork(INetwork network, IDictionary<IDeviceNode, IList<LldpConnectionItem>> connections)
        {
            if (network == null)
                throw new ArgumentNullException("network");

            if (connections == null)
                throw new ArgumentNullException("connections");

            // Go through all remote connections (from LLDP)
            // Ensure that we have a one-to-one relation between port-connections and the remote entries.
            // That is: Remove any connections not in the remote connection list (which was created with manually added devices in mind)
            // and create connections which are not present otherwise.
            foreach(var device in connections.Keys)
            {
                // This *can* happen if we have deleted devices but have not updated in the meantime
                if (network.AsGraph.ContainsVertex(device))
                {
                    // Report entries whose local port, remote device or remote port cannot be
                    // found are skipped.
                    foreach (var conn in connections[device])
                    {
                        // We now need to find the port by local port number...
                        var localPort = device.Ports.FirstOrDefault(p => p.PortNumber == conn.LocalPortNumber);
                        if (localPort != null)
                        {                            
                            // Now find device by ID
                            var remoteDevice = network.Nodes.OfType<IDeviceNode>().FirstOrDefault(d => d.ChassisId == conn.RemoteChassisId);

                            // Could have been deleted or not added at all...
                            if (remoteDevice != null)
                            {                                
                                // A report of a port linked to itself is ignored by the check
                                // below.
                                var remotePort = FindPort(remoteDevice, conn.RemotePortId);

                                // can only happen if the logical link has been deleted after we got our device configurations...
                                if (remotePort != null && (object)localPort != remotePort)
                                {
                                    // Find all manually added connections between both devices, remove them (and by virtue of this also the ports they're on if they have been added by us)
                                    var existingConnections =
                                        device.Ports.Where(p => p.PortConnection != null)
                                                .Where(p => p.IsManuallyAdded && p.PortConnection.OtherPort(p).Device == remoteDevice)
                                                .Select(p => p.PortConnection)
                                            .Concat(remoteDevice.Ports.Where(p => p.PortConnection != null)
                                                .Where(p => p.IsManuallyAdded && p.PortConnection.OtherPort(p).Device == device)
                                                .Select(p => p.PortConnection)).Distinct().ToArray();

                                    // Every manually added link between the two devices is
                                    // removed, along with any manually added port it used, before
                                    // the reported link is made.
                                    foreach(var c in existingConnections)
                                    {
                                        network.RemovePortConnection(c.SourcePort, c.TargetPort);
                                        if (c.SourcePort.IsManuallyAdded)
                                            c.SourcePort.Device.Ports.Remove(c.SourcePort);
                                        if (c.TargetPort.IsManuallyAdded)
                                            c.TargetPort.Device.Ports.Remove(c.TargetPort);
                                    }

                                    // Note that if the link is between manually added devices and the port has already a manually added connection, we don't need to do anything.
                                    if (!(localPort.PortConnection!=null && localPort.PortConnection == remotePort.PortConnection))
                                    {
                                        // Each port may hold only one link, so earlier links on
                                        // either port are removed before the reported link is set.
                                        if (localPort.PortConnection != null)
                                        {
                                            network.RemovePortConnection(localPort, localPort.PortConnection.OtherPort(localPort));
                                        }
                                        if (remotePort.PortConnection != null)
                                        {
                                            network.RemovePortConnection(remotePort, remotePort.PortConnection.OtherPort(remotePort));
                                        }

                                        network.SetPortConnection(true, localPort, remotePort);                                        
                                    }
                                    else
                                    {
                                        // The link already matches the report, so only its state
                                        // is refreshed.
                                        localPort.PortConnection.Up = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            
            // Everything that has a connection, but for which the connection is not in our list, should be marked with Up = false
            // (this can happen if the device has no configuration)
            foreach (var c in network.Connections.OfType<AggregatePortConnection>().Where(c => connections.ContainsKey(c.Source) || connections.ContainsKey(c.Target)).SelectMany(c => c.PortConnections))
            {
                // A device that did not report has no list, and its side of the link is not
                // checked.
                var sourceExplicitConnections = connections.ContainsKey(c.SourcePort.Device)
                                                      ? connections[c.SourcePort.Device]
                                                      : null;
                var targetExplicitConnections = connections.ContainsKey(c.TargetPort.Device)
                                                    ? connections[c.TargetPort.Device]
                                                    : null;

                // A link is marked down when a reporting device does not list the far port and
                // that port was not added by hand; links are never marked up here.
                if ((sourceExplicitConnections != null && !HasConnection(sourceExplicitConnections, c.TargetPort) && !c.TargetPort.IsManuallyAdded) ||
                    (targetExplicitConnections != null && !HasConnection(targetExplicitConnections, c.SourcePort) && !c.SourcePort.IsManuallyAdded))
                {
                    // Might be the case if the device does not send LLDP frames on all ports.
                    c.Up = false;
                }
            }
        }

        /// <summary>
        /// A match needs both the chassis id and the port id of the far port.
        /// </summary>
        private bool HasConnection(IList<LldpConnectionItem> lldpConnectionItems, IPort remotePort)
        {
            return lldpConnectionItems.Any(l => l.RemoteChassisId == remotePort.Device.ChassisId && l.RemotePortId == remotePort.PortId);
        }

        private static IPort FindPort(IDeviceNode deviceNode, Common.LldpPortId portId)
        {
            // Port ids are compared with Equals, so they match by value as LldpPortId defines it.
            return deviceNode.Ports.FirstOrDefault(port => port.PortId.Equals(portId));
        }
    }
}
