/*
 * Walks the network's graph in spanning-tree post-order from a start node. The edge filter passes
 * any edge that is not an aggregate connection, and passes an aggregate connection only while at
 * least one of its member port connections is up.
 */
using System.Collections.Generic;
using System.Linq;

using QuikGraph.Algorithms.Search;

using DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{

    #region Classes

    public class NetworkTraversalOperations : INetworkTraversalOperations
    {
        #region Public Methods
        public IEnumerable<INetworkNode> TraverseSpanningTreePostOrder(INetwork network,
            INetworkNode startNode)
        {
            return network.AsGraph.TraverseSpanningTreePostOrder(
                startNode, edge =>
                {
                    if (!(edge is IAggregatePortConnection))
                    {
                        return true;
                    }
                    return ((IAggregatePortConnection)edge).PortConnections.Any(c => c.Up);
                });
        }
        #endregion
    }

    #endregion

}
