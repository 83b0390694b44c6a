/*
 * Walks a network's spanning tree from a start node and yields the nodes in post-order.
 */
using System.Collections.Generic;

namespace DorroZa.Models.PhysicalNetwork
{
    public interface INetworkTraversalOperations
    {
        IEnumerable<INetworkNode> TraverseSpanningTreePostOrder(INetwork network, INetworkNode startNode);
    }
}
