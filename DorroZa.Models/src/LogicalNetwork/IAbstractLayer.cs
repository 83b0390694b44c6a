/*
 * Declares the contract shared by root and nested layers. A layer holds nodes and connections, can
 * be asked whether it contains a physical network node, and has a parent and an optional viewport.
 * It raises events as nodes and connections are added or removed. ReduceToLayer and
 * ExpandLayerToNodes convert between a group of nodes and a child layer.
 */
using System;
using System.Collections.Generic;
using PhysicalNetwork = DorroZa.Models.PhysicalNetwork;
using Common = DorroZa.Common;
using System.Windows;

namespace DorroZa.Models.LogicalNetwork
{
    public interface IAbstractLayer
    {
        bool Contains(PhysicalNetwork.INetworkNode networkNode);
        IAbstractLayer Parent { get; set; }
        IEnumerable<INode> Nodes { get; }
        IEnumerable<IConnection> Connections { get; }
        Rect? ViewPort { get; set; }

        void Take(INode node);
        void Remove(INode node);

        IConnection Connect([Escape] INode source, [Escape] INode target);
        void Disconnect([Escape] IConnection connection);

        ILayer ReduceToLayer(IEnumerable<INode> nodes);

        event Action<IAbstractLayer, IConnection> ConnectionAdded;
        event Action<IAbstractLayer, IConnection> ConnectionRemoved;

        event Action<IAbstractLayer, INode> NodeAdded;
        event Action<IAbstractLayer, INode> NodeRemoved;

        IEnumerable<INode> ExpandLayerToNodes(ILayer layer);
    }
}
