/*
 * A logical node backed by a physical network node; replacing that node raises ModelChanged with
 * the node, the old model and the new model.
 */
using System;
using DorroZa.Models.PhysicalNetwork;
using Common = DorroZa.Common;

namespace DorroZa.Models.LogicalNetwork
{
    public interface IDeviceNode : INode, Common.IAttachedObjectBinder
    {
        INetworkNode Model { get; set; }
        event Action<IDeviceNode, INetworkNode, INetworkNode> ModelChanged;
    }
}
