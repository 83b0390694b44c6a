/*
 * A physical network of nodes joined by connections, owned by a project and viewable as an
 * undirected QuikGraph graph. Nodes can be added or updated, removed or cleared. Port connections
 * between two ports can be added, set or removed, and general connections can be added or removed.
 * Nodes and connections each have added, replaced and removed events, and port connections have
 * added and removed events.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Net;
using QuikGraph;
using PhysicalNetworkExceptions = DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Models.PhysicalNetwork
{
    public interface INetwork
    {
        int NodeCount { get; }

        IEnumerable<INetworkNode> Nodes { get; }
        IEnumerable<IConnection> Connections { get; }

        IProject Project { get; }

        /// <summary>
        /// Returns an AddOrUpdateNodeResult; setInitialPosition is true when the caller omits it.
        /// </summary>
        AddOrUpdateNodeResult AddOrUpdateNode(INetworkNode node, bool setInitialPosition = true);

        void RemoveNode(INetworkNode node);

        void Clear();

        /// <summary>
        /// Returns a sequence, so an address can match several devices or none.
        /// </summary>
        IEnumerable<IDeviceNode> FindByIp(IPAddress deviceAddress);

        void RemovePortConnection(
            [Escape, NotNull] IPort source,
            [Escape, NotNull] IPort target
        );

        IPortConnection AddPortConnection(
            bool up,
            [Escape, NotNull] IPort source,
            [Escape, NotNull] IPort target
        );

        IPortConnection SetPortConnection(
            bool up,
            [Escape, NotNull] IPort source,
            [Escape, NotNull] IPort target
        );

        void AddConnection([Escape] IConnection connection);

        void RemoveConnection([Escape] IConnection connection);

        event Action<INetwork, IPortConnection> PortConnectionAdded;
        event Action<INetwork, IPortConnection> PortConnectionRemoved;

        event Action<INetwork, IConnection> ConnectionAdded;
        event Action<INetwork, IConnection, IConnection> ConnectionReplaced;
        event Action<INetwork, IConnection> ConnectionRemoved;

        event Action<INetwork, INetworkNode> NodeAdded;
        event Action<INetwork, INetworkNode, INetworkNode> NodeReplaced;
        event Action<INetwork, INetworkNode> NodeRemoved;

        IEnumerable<IConnection> ConnectionsFor(INetworkNode node);

        IUndirectedGraph<INetworkNode, IConnection> AsGraph { get; }
    }
}
