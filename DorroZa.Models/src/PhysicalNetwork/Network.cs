/*
 * Keeps an undirected graph of network nodes (vertices) and connections (edges), and merges each
 * node passed to AddOrUpdateNode into it. A passed node is added as new, merged into a matching
 * existing node, or swapped in for a node of a different type, with that node's connections
 * rebuilt onto it. Aggregate connections group the port connections between two devices; the
 * port-connection methods find, create or drop those aggregates as needed. Node and connection
 * changes raise the matching events and mark the owning project dirty. A side index from IP
 * address to device nodes is updated on node add, remove, replace and on each tracked device's
 * IPAddressChanged event, and it sets every tracked device's IpConflict flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using QuikGraph;
using DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{
    /// <summary>
    /// Node and port mutators reject items whose Network property is not this instance;
    /// AddConnection, RemoveConnection and Clear take their input without such a check.
    /// </summary>
    public class Network : INetwork
    {
        /// <summary>
        /// Used by ReplaceNode to recreate port connections on a replacement node, and by
        /// AddPortConnection for new port connections.
        /// </summary>
        private readonly IPortConnectionFactory m_portConnectionFactory;
        /// <summary>
        /// Creates aggregate connections, both when rebuilding a replaced node's edges and when
        /// AddPortConnection finds no aggregate between two devices.
        /// </summary>
        private readonly IAggregatePortConnectionFactory m_aggregatePortConnectionFactory;
        /// <summary>
        /// Used only by ReplaceNode, to rebuild a non-aggregate connection with the replacement
        /// node as its device end.
        /// </summary>
        private readonly IDorroZaConnectionFactory m_dorroZaConnectionFactory;

        /// <summary>
        /// The single store of which nodes and connections exist; Nodes, Connections, NodeCount and
        /// AsGraph all read it directly.
        /// </summary>
        private readonly IMutableUndirectedGraph<INetworkNode, IConnection> m_graph;

        /// <summary>
        /// Starts at (0,0) and is advanced by SetInitialPosition each time a new node is placed.
        /// </summary>
        private Point m_nextNodePosition;
        /// <summary>
        /// Maps each tracked address to the device nodes currently at it; filled by TrackAddress
        /// and emptied by UntrackAddress, and read by UpdateIpConflicts to set the IpConflict
        /// flags.
        /// </summary>
        private readonly IDictionary<IPAddress, IList<IDeviceNode>> m_devicesAndAddresses = new Dictionary<IPAddress, IList<IDeviceNode>>();

        /// <summary>
        /// The supplied project may be any project type; be careful. The supplied graph factory will be
        /// used by this class to create new graphs.
        /// </summary>
        public Network(
            IProject project,
            IPortConnectionFactory portConnectionFactory,
            IAggregatePortConnectionFactory aggregatePortConnectionFactory,
            IGraphFactory graphFactory,
            IDorroZaConnectionFactory dorroZaConnectionFactory)
        {
            // All five arguments are required; each check runs before any field is set.
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }
            if (portConnectionFactory == null)
            {
                throw new ArgumentNullException(nameof(portConnectionFactory));
            }
            if (aggregatePortConnectionFactory == null)
            {
                throw new ArgumentNullException(nameof(aggregatePortConnectionFactory));
            }
            if (graphFactory == null)
            {
                throw new ArgumentNullException(nameof(graphFactory));
            }
            if (dorroZaConnectionFactory == null)
            {
                throw new ArgumentNullException(nameof(dorroZaConnectionFactory));
            }

            // Kept so MakeDirty can flag unsaved changes on the owning project.
            Project = project;

            m_portConnectionFactory = portConnectionFactory;
            m_aggregatePortConnectionFactory = aggregatePortConnectionFactory;
            m_dorroZaConnectionFactory = dorroZaConnectionFactory;

            // The graph is created once here and never replaced; Clear empties it in place.
            m_graph = graphFactory.CreateUndirectedGraph<INetworkNode, IConnection>();
        }

        /// <summary>
        /// Return the list of connections as part of a graph for easy traversal.
        /// </summary>
        public IUndirectedGraph<INetworkNode, IConnection> AsGraph => m_graph;

        /// <summary>
        /// NodeAdded fires only when AddOrUpdateNode adds a new vertex; NodeRemoved fires from
        /// RemoveNode, Clear and duplicate removal, but not for a node that is replaced.
        /// </summary>
        public event Action<INetwork, INetworkNode> NodeAdded;
        public event Action<INetwork, INetworkNode, INetworkNode> NodeReplaced;
        public event Action<INetwork, INetworkNode> NodeRemoved;

        /// <summary>
        /// Connections rebuilt during a node replacement raise ConnectionReplaced with the old and
        /// new connection, not ConnectionAdded.
        /// </summary>
        public event Action<INetwork, IConnection> ConnectionAdded;
        public event Action<INetwork, IConnection, IConnection> ConnectionReplaced;
        /// <summary>
        /// A node replacement removes the old node's edges without ConnectionRemoved, though
        /// PortConnectionRemoved still fires for their port connections.
        /// </summary>
        public event Action<INetwork, IConnection> ConnectionRemoved;

        /// <summary>
        /// PortConnectionAdded fires for each child of an aggregate added with events, and for each
        /// port connection made by AddPortConnection.
        /// </summary>
        public event Action<INetwork, IPortConnection> PortConnectionAdded;
        public event Action<INetwork, IPortConnection> PortConnectionRemoved;

        /// <summary>
        /// Called after each graph mutation; SetPortConnection calls it only when the Up flag
        /// actually changes.
        /// </summary>
        private void MakeDirty() => Project.IsDirty = true;

        public int NodeCount => m_graph.VertexCount;

        /// <summary>
        /// Nodes and Connections hand out the graph's own sequences, so code that removes items
        /// while enumerating them must take a copy first, as the loops here do with ToArray and
        /// ToList.
        /// </summary>
        public IEnumerable<INetworkNode> Nodes => m_graph.Vertices;

        public IEnumerable<IConnection> Connections => m_graph.Edges;

        public IProject Project { get; }

        /// <summary>
        /// Returns the node that now lives in the network, which may be the passed node or an
        /// existing one, plus whether a new vertex was added.
        /// </summary>
        public AddOrUpdateNodeResult AddOrUpdateNode(INetworkNode node, bool setInitialPosition = true)
        {
            // Precondition: the node was created for this network, as shown by its Network
            // property.
            if (node.Network != this)
            {
                throw new ArgumentException("Node does not belong to this Network", nameof(node));
            }

            // Two nodes match if they are the same object, or if both are DorroZa nodes. Two
            // non-manual device nodes that both have a chassis id match on that id. Any other
            // device nodes match on IP address.
            var existingNode = m_graph.Vertices.FirstOrDefault(n => AreSameNodes(n, node));

            // If we're trying to add the same node, return it
            if (node == existingNode)
            {
                // Nothing changes in this case: no dirty flag, no events and no duplicate removal.
                return new AddOrUpdateNodeResult(existingNode, false);
            }

            INetworkNode addedOrUpdatedNode;
            bool wasAdded = false;

            if (existingNode != null)
            {
                // UpdateNode returns the existing node when it merges fields, or the passed node
                // when it replaces the existing one; wasAdded stays false either way.
                addedOrUpdatedNode = UpdateNode(existingNode, node);
            }
            else
            {
                m_graph.AddVertex(node);

                // Callers passing false keep whatever Position the node already has.
                if (setInitialPosition)
                {
                    SetInitialPosition(node);
                }

                wasAdded = true;

                addedOrUpdatedNode = node;

                // Fired after the vertex is added and placed, so handlers find the node in the
                // graph; FireNodeAdded also registers its IP address.
                FireNodeAdded(node);
            }

            // Remove dups
            GarbageCollectNodes(addedOrUpdatedNode);

            // Reached on every path except the early return for the same node object.
            MakeDirty();
            
            // A newly added or replacing device is subscribed here. An updated existing node
            // already holds its subscription.
            if (addedOrUpdatedNode != existingNode && addedOrUpdatedNode is IDeviceNode deviceNode)
            {
                // RemoveNodeInternal removes this handler again, so a removed or replaced node
                // stops updating the IP index.
                deviceNode.IPAddressChanged += OnIPAddressChangedForNode;
            }

            return new AddOrUpdateNodeResult(addedOrUpdatedNode, wasAdded);
        }

        /// <summary>
        /// Lays new nodes out on a grid of 90-unit cells, ten per row. After a node is placed at
        /// X=810, X becomes 900, and 900/90 = 10 &gt; 9 moves the next node to X=0 one row lower.
        /// </summary>
        private void SetInitialPosition(INetworkNode node)
        {
            node.Position = m_nextNodePosition;

            m_nextNodePosition.X += 90;

            if (m_nextNodePosition.X / 90 > 9)
            {
                m_nextNodePosition.Y += 90;
                m_nextNodePosition.X = 0;
            }
        }

        /// <summary>
        /// Removes other device nodes that have no ChassisId and share the kept node's IP address.
        /// Nodes with a ChassisId stay even when their address matches, and non-device nodes skip
        /// the sweep. The ToArray snapshot is needed because each removal changes the vertex set
        /// being filtered. Removals raise events and update the IP index.
        /// </summary>
        private void GarbageCollectNodes(INetworkNode addedOrUpdatedNode)
        {
            if (!(addedOrUpdatedNode is IDeviceNode deviceNode))
            {
                return;
            }

            foreach (var n in m_graph.Vertices.OfType<IDeviceNode>().Where(n => n != deviceNode && n.ChassisId == null && Equals(n.IPAddress, deviceNode.IPAddress)).ToArray())
            {
                RemoveNodeInternal(n, true);
            }
        }

        //Nodes could be new but there may be situations where:
        //node exists in network and may need updating
        //node exists but has changed type and needs to be replaced with new type
        //in above 2 scenarios we must use the new/scanned node object to update
        //the existing node and return that one that should live in our network.
        private INetworkNode UpdateNode(INetworkNode existingNode, INetworkNode scannedNode)
        {
            // A scanned DorroZa node never alters the one already in the network.
            if (scannedNode is IDorroZaNode)
            {
                // AreSameNodes treats any two DorroZa nodes as the same, so a second DorroZa node
                // passed to AddOrUpdateNode is dropped and never becomes a vertex.
                return existingNode;
            }

            //Updating Node with info
            if (scannedNode is IUnknownDeviceNode || AreSameNodeTypes(existingNode, scannedNode))
            {
                // A scanned unknown node is merged into the existing node whatever its type, so a
                // scan that learns less never replaces a known device type.
                UpdateNodeFields(existingNode, scannedNode);
                return existingNode;
            }

            //Replacing Nodes type
            ReplaceNode(existingNode, scannedNode);
            // The scanned node now takes the existing node's place, and AddOrUpdateNode subscribes
            // to its IP changes.
            return scannedNode;
        }

        private void ReplaceNode(INetworkNode existingNode, INetworkNode scannedNode)
        {
            // Copied first so the replacement appears where the old node was drawn.
            scannedNode.Position = existingNode.Position;

            if (existingNode is IDeviceNode && scannedNode is IDeviceNode)
            {
                //Some things we can still copy overs from old node.
                ((IDeviceNode)scannedNode).TakeIdentityOf((IDeviceNode)existingNode);
            }

            // Between OEM and Vendor types the old connections are dropped, not carried over.
            // Listeners receive NodeReplaced and a PortConnectionRemoved for each old port
            // connection, but no ConnectionRemoved.
            if (existingNode is IOemDeviceNode existingOEMDeviceNode && scannedNode is IVendorDeviceNode)
            {
                // OEM -> Vendor. Wipe out old node and replace it
                RemoveNodeInternal(existingNode, false);
                m_graph.AddVertex(scannedNode);
                // FireNodeReplaced also moves the IP index entry from the old node to the new one.
                FireNodeReplaced(existingNode, scannedNode);
                return;
            }
            else if (existingNode is IVendorDeviceNode existingVendorDevice && scannedNode is IOemDeviceNode)
            {
                // Vendor -> OEM. Wipe out old node and replace it
                RemoveNodeInternal(existingNode, false);
                // Same handling as the OEM-to-Vendor branch above, in the other direction.
                m_graph.AddVertex(scannedNode);
                FireNodeReplaced(existingNode, scannedNode);
                return;
            }

            // Otherwise, open/unknown. Move the connections to the new node

            var existingDeviceNode = (IDeviceNode)existingNode;

            // Maps each old connection to its rebuilt counterpart. The new edges are put into the
            // graph only after the old node is removed, and each pair is then reported through
            // ConnectionReplaced.
            var connectionMap = new Dictionary<IConnection, IConnection>();

            // Replicate vertices
            m_graph.AddVertex(scannedNode);

            // A node without connections only has its vertex swapped.
            if (existingDeviceNode.Connections.Any())
            {
                var newDeviceNode = (IDeviceNode)scannedNode;

                // Replicate edges, but swap in the replacement node as one of the endpoints
                foreach (var connection in existingDeviceNode.Connections)
                {
                    switch (connection)
                    {
                        case IAggregatePortConnection aggregateConnection:
                            {
                                // Picks whichever endpoint is not the old node. The rebuilt
                                // aggregate always has the new node as Source, e.g. an old edge
                                // B→old becomes new→B.
                                var otherVertex = aggregateConnection.Source != existingDeviceNode
                                    ? aggregateConnection.Source
                                    : aggregateConnection.Target;

                                var newConnection = m_aggregatePortConnectionFactory.Create(newDeviceNode, otherVertex);
                                connectionMap.Add(connection, newConnection);

                                foreach (var pc in aggregateConnection.PortConnections)
                                {
                                    // Takes the port on the old node's side: SourcePort if the old
                                    // node was Source, else TargetPort. That port object moves to
                                    // the new node and becomes the source of the recreated port
                                    // connection, matching the new aggregate's orientation.
                                    var port = aggregateConnection.Source == existingDeviceNode ? pc.SourcePort : pc.TargetPort;
                                    var otherEndport = pc.OtherPort(port);

                                    newDeviceNode.Ports.Add(port);
                                    // Each recreated port connection keeps the old one's Up state;
                                    // the old port connections are disposed when the old node's
                                    // edges are removed.
                                    newConnection.PortConnections.Add(m_portConnectionFactory.Create(pc.Up, port, otherEndport));
                                }

                                break;
                            }
                        default:
                            {
                                // Any connection that is not an aggregate is cast to
                                // IDorroZaConnection, and the cast throws for any other kind.
                                var dorroZaConnection = (IDorroZaConnection)connection;

                                // Keeps the same Source and DevicePort, with the replacement
                                // device as the device end.
                                var newConnection = m_dorroZaConnectionFactory.Create(dorroZaConnection.Source, newDeviceNode, dorroZaConnection.DevicePort);
                                connectionMap.Add(connection, newConnection);
                                newDeviceNode.Ports.Add(dorroZaConnection.DevicePort);
                                break;
                            }
                    }
                }
            }

            // Kill the old node
            RemoveNodeInternal(existingNode, false);

            // Fire node update events
            FireNodeReplaced(existingNode, scannedNode);

            // Fire off events
            foreach (var kvp in connectionMap)
            {
                // Added without events, so listeners learn of rebuilt edges only through the
                // ConnectionReplaced pair, with no ConnectionAdded or PortConnectionAdded.
                AddConnectionInternal(kvp.Value, false);
                ConnectionReplaced?.Invoke(this, kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Merges scanned values into the existing node so that a null scanned value means "not
        /// reported" and keeps what was there. The common device fields are merged first, then the
        /// OEM or Vendor fields when both nodes share that type.
        /// </summary>
        private void UpdateNodeFields(INetworkNode existingNode, INetworkNode scannedNode)
        {
            if (existingNode is IDeviceNode existingDeviceNode && scannedNode is IDeviceNode scannedDeviceNode)
            {
                //need to update values over to existing node without overwriting them with missing scanned values
                existingDeviceNode.IPAddress = scannedDeviceNode.IPAddress ?? existingDeviceNode.IPAddress;
                existingDeviceNode.Hostname = scannedDeviceNode.Hostname ?? existingDeviceNode.Hostname;
                existingDeviceNode.Location = scannedDeviceNode.Location ?? existingDeviceNode.Location;
                // IsManuallyAdded is a plain bool, so it is always taken from the scanned node
                // rather than falling back.
                existingDeviceNode.IsManuallyAdded = scannedDeviceNode.IsManuallyAdded;
                existingDeviceNode.ChassisId = scannedDeviceNode.ChassisId ?? existingDeviceNode.ChassisId;
                existingDeviceNode.ArpMAC = scannedDeviceNode.ArpMAC ?? existingDeviceNode.ArpMAC;
                existingDeviceNode.Netmask = scannedDeviceNode.Netmask ?? existingDeviceNode.Netmask;
                existingDeviceNode.Family = scannedDeviceNode.Family ?? existingDeviceNode.Family;
                existingDeviceNode.Model = scannedDeviceNode.Model ?? existingDeviceNode.Model;
                existingDeviceNode.SerialNumber = scannedDeviceNode.SerialNumber ?? existingDeviceNode.SerialNumber;
                existingDeviceNode.DefaultGateway = scannedDeviceNode.DefaultGateway ?? existingDeviceNode.DefaultGateway;
                existingDeviceNode.ScannedNetwork = scannedDeviceNode.ScannedNetwork ?? existingDeviceNode.ScannedNetwork;
                existingDeviceNode.ScannedNetworkMask = scannedDeviceNode.ScannedNetworkMask ?? existingDeviceNode.ScannedNetworkMask;
                existingDeviceNode.FirmwareVersion = scannedDeviceNode.FirmwareVersion ?? existingDeviceNode.FirmwareVersion;

                // An empty scanned VLAN list leaves the existing list untouched; otherwise the
                // existing list is made to hold exactly the scanned IDs. Example: existing
                // {10,20}, scanned {20,30}: 30 is appended, then 10 is removed, giving {20,30}.
                if (scannedDeviceNode.VlanIds.Any())
                {
                    foreach (var n in scannedDeviceNode.VlanIds)
                    {
                        if (!existingDeviceNode.VlanIds.Contains(n))
                        {
                            existingDeviceNode.VlanIds.Add(n);
                        }
                    }

                    // Remove any VLAN IDs that were not scanned
                    foreach (var n in existingDeviceNode.VlanIds.Where(vlanId => !scannedDeviceNode.VlanIds.Contains(vlanId)).ToList())
                    {
                        // The ToList above snapshots the IDs to drop, so this removal does not
                        // change a sequence that is being enumerated.
                        existingDeviceNode.VlanIds.Remove(n);
                    }
                }
            }

            // if node is OEM, go through OEM values
            if (existingNode is IOemDeviceNode && scannedNode is IOemDeviceNode)
            {
                // Applied only when both nodes are OEM devices; a mixed pair never reaches here
                // from UpdateNode unless the scanned node is unknown.
                var existingOEMDeviceNode = (IOemDeviceNode)existingNode;
                var scannedOEMDeviceNode = (IOemDeviceNode)scannedNode;

                existingOEMDeviceNode.FirmwareVersion = scannedOEMDeviceNode.FirmwareVersion ?? existingOEMDeviceNode.FirmwareVersion;
                existingOEMDeviceNode.SelfTest = scannedOEMDeviceNode.SelfTest ?? existingOEMDeviceNode.SelfTest;
                existingOEMDeviceNode.OperatingMode = scannedOEMDeviceNode.OperatingMode ?? existingOEMDeviceNode.OperatingMode;
                existingOEMDeviceNode.NetworkRegistration = scannedOEMDeviceNode.NetworkRegistration ?? existingOEMDeviceNode.NetworkRegistration;
                existingOEMDeviceNode.RfLevel = scannedOEMDeviceNode.RfLevel ?? existingOEMDeviceNode.RfLevel;
                existingOEMDeviceNode.NetworkProvider = scannedOEMDeviceNode.NetworkProvider ?? existingOEMDeviceNode.NetworkProvider;
                existingOEMDeviceNode.NetworkCellLocationId = scannedOEMDeviceNode.NetworkCellLocationId ?? existingOEMDeviceNode.NetworkCellLocationId;
                existingOEMDeviceNode.NetworkCellId = scannedOEMDeviceNode.NetworkCellId ?? existingOEMDeviceNode.NetworkCellId;
                existingOEMDeviceNode.PacketNetworkConnectionState = scannedOEMDeviceNode.PacketNetworkConnectionState ?? existingOEMDeviceNode.PacketNetworkConnectionState;
                existingOEMDeviceNode.PacketNetworkCurrentSessionTime = scannedOEMDeviceNode.PacketNetworkCurrentSessionTime ?? existingOEMDeviceNode.PacketNetworkCurrentSessionTime;
                existingOEMDeviceNode.PacketNetworkTotalSessionTime = scannedOEMDeviceNode.PacketNetworkTotalSessionTime ?? existingOEMDeviceNode.PacketNetworkTotalSessionTime;
                existingOEMDeviceNode.CsdNetworkConnectionState = scannedOEMDeviceNode.CsdNetworkConnectionState ?? existingOEMDeviceNode.CsdNetworkConnectionState;
                existingOEMDeviceNode.CsdNetworkSessions = scannedOEMDeviceNode.CsdNetworkSessions ?? existingOEMDeviceNode.CsdNetworkSessions;
                existingOEMDeviceNode.CsdNetworkCurrentSessionTime = scannedOEMDeviceNode.CsdNetworkCurrentSessionTime ?? existingOEMDeviceNode.CsdNetworkCurrentSessionTime;
                existingOEMDeviceNode.CsdNetworkTotalSessionTime = scannedOEMDeviceNode.CsdNetworkTotalSessionTime ?? existingOEMDeviceNode.CsdNetworkTotalSessionTime;
            }

            //if node is of vendor type go through vendor values
            if (existingNode is IVendorDeviceNode && scannedNode is IVendorDeviceNode)
            {
                // Applied only when both nodes are Vendor devices.
                var nodeToModify = (IVendorDeviceNode)existingNode;
                var scannedVendorNode = (IVendorDeviceNode)scannedNode;

                nodeToModify.FirmwareVersion = scannedVendorNode.FirmwareVersion ?? nodeToModify.FirmwareVersion;
                nodeToModify.FirmwareBackupVersion = scannedVendorNode.FirmwareBackupVersion ?? nodeToModify.FirmwareBackupVersion;
                nodeToModify.AvailableMemory = scannedVendorNode.AvailableMemory ?? nodeToModify.AvailableMemory;
                nodeToModify.CpuUsage1 = scannedVendorNode.CpuUsage1 ?? nodeToModify.CpuUsage1;
                nodeToModify.CpuUsage5 = scannedVendorNode.CpuUsage5 ?? nodeToModify.CpuUsage5;
                nodeToModify.CpuUsage15 = scannedVendorNode.CpuUsage15 ?? nodeToModify.CpuUsage15;
                nodeToModify.FRNTMode = scannedVendorNode.FRNTMode ?? nodeToModify.FRNTMode;
                nodeToModify.ChassisTemperature = scannedVendorNode.ChassisTemperature ?? nodeToModify.ChassisTemperature;
                nodeToModify.SystemUptime = scannedVendorNode.SystemUptime ?? nodeToModify.SystemUptime;
                nodeToModify.SumAlarm = scannedVendorNode.SumAlarm ?? nodeToModify.SumAlarm;
                nodeToModify.Power1 = scannedVendorNode.Power1 ?? nodeToModify.Power1;
                nodeToModify.Power2 = scannedVendorNode.Power2 ?? nodeToModify.Power2;
            }
        }

        /// <summary>
        /// Groups nodes into four families; any mixed pair gives false. UpdateNode uses this to
        /// choose between merging and replacing, e.g. existing unknown with scanned Vendor gives
        /// false, so the node is replaced.
        /// </summary>
        private bool AreSameNodeTypes(INetworkNode left, INetworkNode right)
        {
            if (left is IUnknownDeviceNode && right is IUnknownDeviceNode) return true;
            if (left is IOemDeviceNode && right is IOemDeviceNode) return true;
            if (left is IVendorDeviceNode && right is IVendorDeviceNode) return true;
            if (left is IDorroZaNode && right is IDorroZaNode) return true;

            return false;
        }

        /// <summary>
        /// Decides whether a passed node matches a vertex already in the graph. Any node that is
        /// not a DorroZa node is cast to IDeviceNode, and the cast throws for other kinds.
        /// </summary>
        private bool AreSameNodes(INetworkNode left, INetworkNode right)
        {
            if (left == right)
            {
                return true;
            }

            if (left is IDorroZaNode && right is IDorroZaNode)
            {
                return true;
            }

            if ((left is IDorroZaNode && !(right is IDorroZaNode)) || (!(left is IDorroZaNode) && right is IDorroZaNode))
            {
                return false;
            }

            var leftDevice = (IDeviceNode)left;
            var rightDevice = (IDeviceNode)right;

            if (!leftDevice.IsManuallyAdded && !rightDevice.IsManuallyAdded
                && leftDevice.ChassisId != null && rightDevice.ChassisId != null)
            {
                // Chassis IDs win over addresses: two scanned devices at the same IP with chassis
                // IDs "A" and "B" do not match. If either device was added manually, the IP
                // comparison below decides.
                return Equals(leftDevice.ChassisId, rightDevice.ChassisId);
            }

            //implied if above not true
            return Equals(leftDevice.IPAddress, rightDevice.IPAddress);
        }

        /// <summary>
        /// Moves the device from its old index entry to its new one, then recomputes conflicts at
        /// both addresses. Example: A and B both at one address are flagged; when A moves to a free
        /// address, B is left alone and is unflagged, and A alone at the new address is unflagged
        /// too.
        /// </summary>
        private void OnIPAddressChangedForNode(IDeviceNode sender, IPAddress oldAddress, IPAddress newAddress)
        {
            UntrackAddress(oldAddress, sender);

            TrackAddress(sender);

            UpdateIpConflicts(oldAddress);
            UpdateIpConflicts(newAddress);
        }

        /// <summary>
        /// Snapshots nodes and edges before emptying the graph, then raises removal events. Each
        /// port connection's event comes before its aggregate's, and all connection events come
        /// before node events. FireNodeRemoved also empties the IP index entry for each device.
        /// </summary>
        public void Clear()
        {
            var nodes = m_graph.Vertices.ToArray();
            var edges = m_graph.Edges.ToArray();

            m_graph.Clear();

            foreach (var connection in edges)
            {
                if (connection is IAggregatePortConnection aggregateConnection)
                {
                    foreach (var pc in aggregateConnection.PortConnections)
                    {
                        PortConnectionRemoved?.Invoke(this, pc);
                    }
                }

                ConnectionRemoved?.Invoke(this, connection);
            }

            foreach (var node in nodes)
            {
                FireNodeRemoved(node);
            }

            MakeDirty();
        }

        /// <summary>
        /// Scans the graph lazily each time the result is enumerated, not the IP index. Nodes
        /// without an address never match, so a null argument yields nothing.
        /// </summary>
        public IEnumerable<IDeviceNode> FindByIp(IPAddress deviceAddress)
        {
            return Nodes.OfType<IDeviceNode>().Where(v => v.IPAddress != null && v.IPAddress.Equals(deviceAddress));
        }

        /// <summary>
        /// Finds the port connection by PortId in either direction; if there is none, nothing
        /// happens and no event fires. The aggregate holding it is removed too once it has no port
        /// connections left.
        /// </summary>
        public void RemovePortConnection(IPort source, IPort target)
        {
            if (source.Device.Network != this)
            {
                throw new ArgumentException("Port does not belong to this Network", nameof(source));
            }

            if (target.Device.Network != this)
            {
                throw new ArgumentException("Port does not belong to this Network", nameof(target));
            }

            var sourcePortId = source.PortId;
            var targetPortId = target.PortId;

            // get the specific port connection
            var connection = Connections
                .OfType<IAggregatePortConnection>()
                .SelectMany(e => e.PortConnections.Where(c => (c.SourcePort.PortId.Equals(sourcePortId) && c.TargetPort.PortId.Equals(targetPortId)) ||
                                                              (c.SourcePort.PortId.Equals(targetPortId) && c.TargetPort.PortId.Equals(sourcePortId))))
                .FirstOrDefault();

            if (connection == null)
            {
                return;
            }

            // now find the parent connection
            var edge = m_graph.Edges.Where(e => e is IAggregatePortConnection).Single(e => ((IAggregatePortConnection)e).PortConnections.Contains(connection));

            // remove the port connection
            var aggregateEdge = (IAggregatePortConnection)edge;
            // Order: detach from the aggregate, mark dirty, dispose, then notify; handlers receive
            // the already disposed port connection.
            aggregateEdge.PortConnections.Remove(connection);
            MakeDirty();
            connection.Dispose();

            PortConnectionRemoved?.Invoke(this, connection);

            // remove the parent connection if needed
            if (!aggregateEdge.PortConnections.Any())
            {
                // The aggregate is removed only when its last port connection is gone, and it is
                // disposed of no further here.
                m_graph.RemoveEdge(edge);

                ConnectionRemoved?.Invoke(this, aggregateEdge);
            }
        }

        /// <summary>
        /// emitEvents gates only ConnectionRemoved; PortConnectionRemoved fires for each child in
        /// every case. The children are disposed but left in the aggregate's list. Single throws
        /// InvalidOperationException if the connection is not an edge of this graph.
        /// </summary>
        private void RemoveConnectionInternal(IConnection connection, bool emitEvents)
        {
            // remove all port connections in the connection.
            // we need to do this first to send the port connection events before
            // the connection event, as port connections are children of a connection
            if (connection is IAggregatePortConnection aggregateConnection)
            {
                foreach (var pc in aggregateConnection.PortConnections.ToList())
                {
                    pc.Dispose();

                    PortConnectionRemoved?.Invoke(this, pc);
                }
            }

            m_graph.RemoveEdge(m_graph.Edges.Single(e => e == connection));

            if (emitEvents)
            {
                ConnectionRemoved?.Invoke(this, connection);
            }
        }

        /// <summary>
        /// Public form: always raises events and marks the project dirty.
        /// </summary>
        public void RemoveConnection(IConnection connection)
        {
            RemoveConnectionInternal(connection, true);
            MakeDirty();
        }

        /// <summary>
        /// Adds the edge before notifying, and raises the parent's event before its children's, the
        /// reverse of removal order.
        /// </summary>
        private void AddConnectionInternal(IConnection connection, bool emitEvents)
        {
            // add the edge
            m_graph.AddEdge(connection);

            if (!emitEvents)
            {
                return;
            }

            ConnectionAdded?.Invoke(this, connection);

            // send out an event for each child port connection added
            if (connection is IAggregatePortConnection aggregateConnection)
            {
                foreach (var pc in aggregateConnection.PortConnections)
                {
                    PortConnectionAdded?.Invoke(this, pc);
                }
            }
        }

        /// <summary>
        /// Public form: always raises events and marks the project dirty.
        /// </summary>
        public void AddConnection(IConnection connection)
        {
            AddConnectionInternal(connection, true);
            MakeDirty();
        }

        /// <summary>
        /// Reuses the aggregate between the two devices in either orientation, or creates one. The
        /// new port connection is oriented to the aggregate. For example, with an aggregate whose
        /// Source is B and Target is A, a call with (portA, portB) creates (portB, portA). It does
        /// not look for an existing port connection on the same ports; SetPortConnection does that
        /// lookup first.
        /// </summary>
        public IPortConnection AddPortConnection(bool up, IPort source, IPort target)
        {
            if (source.Device.Network != this)
            {
                throw new ArgumentException("Port does not belong to this Network", nameof(source));
            }

            if (target.Device.Network != this)
            {
                throw new ArgumentException("Port does not belong to this Network", nameof(target));
            }

            // attempt to locate pre-existing aggregate connection first
            var aggregateConnection = Connections
                .OfType<IAggregatePortConnection>()
                .FirstOrDefault(e => (e.Source == source.Device && e.Target == target.Device) ||
                                     (e.Source == target.Device && e.Target == source.Device));

            if (aggregateConnection == null)
            {
                aggregateConnection = m_aggregatePortConnectionFactory.Create(source.Device, target.Device);
                // Added with events before the port connection is attached, so ConnectionAdded
                // fires first and this port connection gets its own PortConnectionAdded below.
                AddConnectionInternal(aggregateConnection, true);
            }

            // check if the Source needs to be swapped and create connection
            bool srcMatches = aggregateConnection.Source == source.Device;
            var portConnection = m_portConnectionFactory.Create(up, srcMatches ? source : target, srcMatches ? target : source);

            // add port connection
            aggregateConnection.PortConnections.Add(portConnection);
            MakeDirty();

            PortConnectionAdded?.Invoke(this, portConnection);

            return portConnection;
        }

        /// <summary>
        /// Updates the Up flag of a port connection matched by PortId in either direction, or falls
        /// back to AddPortConnection. Changing Up raises no event; it only marks the project dirty.
        /// </summary>
        public IPortConnection SetPortConnection(bool up, IPort source, IPort target)
        {
            if (source.Device.Network != this)
            {
                throw new ArgumentException("Port does not belong to this Network", nameof(source));
            }

            if (target.Device.Network != this)
            {
                throw new ArgumentException("Port does not belong to this Network", nameof(target));
            }

            var sourcePortId = source.PortId;
            var targetPortId = target.PortId;

            // get the specific port connection
            var connection = Connections
                .OfType<IAggregatePortConnection>()
                .SelectMany(e => e.PortConnections.Where(c => (c.SourcePort.PortId.Equals(sourcePortId) && c.TargetPort.PortId.Equals(targetPortId)) ||
                                                              (c.SourcePort.PortId.Equals(targetPortId) && c.TargetPort.PortId.Equals(sourcePortId))))
                .FirstOrDefault();

            if (connection != null)
            {
                if (connection.Up != up)
                {
                    connection.Up = up;
                    MakeDirty();
                }

                return connection;
            }

            return AddPortConnection(up, source, target);
        }

        /// <summary>
        /// Removes the node's edges (from a snapshot), then the vertex, then marks dirty. With
        /// emitEvents false, neither ConnectionRemoved nor FireNodeRemoved runs, so the IP index is
        /// not updated here; ReplaceNode relies on FireNodeReplaced for that.
        /// </summary>
        private void RemoveNodeInternal(INetworkNode node, bool emitEvents)
        {
            foreach (var connection in m_graph.AdjacentEdges(node).ToList())
            {
                RemoveConnectionInternal(connection, emitEvents);
            }

            m_graph.RemoveVertex(node);

            MakeDirty();

            if (emitEvents)
            {
                FireNodeRemoved(node);
            }

            if (node is IDeviceNode deviceNode)
            {
                // Unsubscribed whether or not events were emitted, so a replaced node no longer
                // updates the index.
                deviceNode.IPAddressChanged -= OnIPAddressChangedForNode;
            }
        }

        /// <summary>
        /// Dirty marking happens inside RemoveNodeInternal.
        /// </summary>
        public void RemoveNode(INetworkNode node)
        {
            if (node.Network != this)
            {
                throw new ArgumentException("Node does not belong to this Network", nameof(node));
            }

            RemoveNodeInternal(node, true);
        }

        /// <summary>
        /// Returns the graph's own adjacency sequence for the node.
        /// </summary>
        public IEnumerable<IConnection> ConnectionsFor(INetworkNode node) => m_graph.AdjacentEdges(node);

        /// <summary>
        /// NodeAdded fires before the address is tracked, so handlers see IpConflict values from
        /// before this node arrived.
        /// </summary>
        private void FireNodeAdded(INetworkNode node)
        {
            NodeAdded?.Invoke(this, node);

            if (node is IDeviceNode deviceNode)
            {
                TrackAddress(deviceNode);
                UpdateIpConflicts(deviceNode);
            }
        }

        /// <summary>
        /// Untracks first so the conflict check counts only the devices that remain; a single
        /// remaining device is unflagged.
        /// </summary>
        private void FireNodeRemoved(INetworkNode node)
        {
            NodeRemoved?.Invoke(this, node);

            if (node is IDeviceNode deviceNode)
            {
                UntrackAddress(deviceNode);
                UpdateIpConflicts(deviceNode);
            }
        }

        /// <summary>
        /// Untracks the old device and tracks the new one, then recomputes conflicts at both
        /// addresses. When the addresses are equal, the new node simply takes the old one's place
        /// in that address's list.
        /// </summary>
        private void FireNodeReplaced(INetworkNode oldNode, INetworkNode newNode)
        {
            NodeReplaced?.Invoke(this, oldNode, newNode);

            var oldDevice = oldNode as IDeviceNode;
            var newDevice = newNode as IDeviceNode;

            if (oldDevice != null)
            {
                UntrackAddress(oldDevice);
            }

            if (newDevice != null)
            {
                TrackAddress(newDevice);
            }

            UpdateIpConflicts(oldDevice);
            UpdateIpConflicts(newDevice);
        }

        // Start IP conflict work

        private void TrackAddress(IDeviceNode deviceNode)
        {
            // A list is created the first time an address is seen.
            if (!m_devicesAndAddresses.TryGetValue(deviceNode.IPAddress, out IList<IDeviceNode> existingDevices))
            {
                m_devicesAndAddresses.Add(deviceNode.IPAddress, existingDevices = new List<IDeviceNode>());
            }

            existingDevices.Add(deviceNode);
        }

        private void UntrackAddress(IDeviceNode deviceNode) => UntrackAddress(deviceNode.IPAddress, deviceNode);

        /// <summary>
        /// Takes the address explicitly because, during an IP change, the device already reports
        /// its new address. Emptied lists are removed so the map holds only addresses in use, and
        /// an unknown address is a no-op.
        /// </summary>
        private void UntrackAddress(IPAddress address, IDeviceNode deviceNode)
        {
            if (m_devicesAndAddresses.TryGetValue(address, out IList<IDeviceNode> existingDevices))
            {
                existingDevices.Remove(deviceNode);

                if (!existingDevices.Any())
                {
                    m_devicesAndAddresses.Remove(address);
                }
            }
        }

        private void UpdateIpConflicts(IDeviceNode singleDevice) => UpdateIpConflicts(singleDevice.IPAddress);

        /// <summary>
        /// Sets IpConflict on every device at the address to whether two or more share it, e.g.
        /// three devices give true for each. An address with no tracked devices yields an empty
        /// array and nothing changes.
        /// </summary>
        private void UpdateIpConflicts(IPAddress address)
        {
            var devices = GetDevicesWithIpAddress(address);

            foreach (var v in devices)
            {
                v.IpConflict = devices.Count > 1;
            }
        }

        /// <summary>
        /// Returns the tracked list itself, not a copy.
        /// </summary>
        private IList<IDeviceNode> GetDevicesWithIpAddress(IPAddress address)
        {
            return m_devicesAndAddresses.TryGetValue(address, out var existingDevices)
                ? existingDevices
                : new IDeviceNode[0];
        }

        // End IP conflict work
    }
}
