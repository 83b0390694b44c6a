/*
 * Flattens a node into the physical network nodes it covers. A device node gives its one model,
 * and a layer node gives, recursively and lazily, the models of every device inside its layer. Any
 * other node type fails the cast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Models.LogicalNetwork
{
    public static class NodeExtensions
    {
        public static IEnumerable<INetworkNode> GetDeviceModels(this INode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            IDeviceNode deviceNode = node as IDeviceNode;
            if (deviceNode != null)
            {
                return new[] { deviceNode.Model };
            }
            return ((ILayerNode)node).Layer.Nodes.Select(childNode => childNode.GetDeviceModels()).SelectMany(n => n);
        }
    }
}
