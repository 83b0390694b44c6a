/*
 * Holds two lookup tables for one logical network tree: physical node to device node, and physical
 * connection to logical connection. Get throws KeyNotFoundException for an unknown key, Set
 * overwrites an existing entry, and Clear on an absent key does nothing.
 */
using DorroZa.Models.PhysicalNetwork;
using System.Collections.Generic;

namespace DorroZa.Models.LogicalNetwork
{
    public class Cache : ICache
    {
        /// <summary>
        /// One entry per physical node; RootLayer fills it when device nodes are created and
        /// re-keys it when a node is replaced.
        /// </summary>
        private readonly IDictionary<INetworkNode, IDeviceNode> m_nodes = new Dictionary<INetworkNode, IDeviceNode>();
        private readonly IDictionary<Models.PhysicalNetwork.IConnection, IConnection> m_connections = new Dictionary<Models.PhysicalNetwork.IConnection, IConnection>();

        public IDeviceNode Get(INetworkNode networkNode)
        {
            return m_nodes[networkNode];
        }

        public void Set(INetworkNode networkNode, IDeviceNode deviceNode)
        {
            m_nodes[networkNode] = deviceNode;
        }

        public void Clear(INetworkNode networkNode)
        {
            m_nodes.Remove(networkNode);
        }

        public IConnection Get(Models.PhysicalNetwork.IConnection physicalConnection)
        {
            return m_connections[physicalConnection];
        }

        public void Set(Models.PhysicalNetwork.IConnection physicalConnection, IConnection connection)
        {
            m_connections[physicalConnection] = connection;
        }

        public void Clear(Models.PhysicalNetwork.IConnection physicalConnection)
        {
            m_connections.Remove(physicalConnection);
        }
    }
}
