/*
 * Creates new mutable QuikGraph graphs behind an interface; the bidirectional graph uses the
 * caller's parallel-edge setting, while the undirected graph always disallows parallel edges.
 */
using QuikGraph;

namespace DorroZa.Common
{
    public class GraphFactory: IGraphFactory
    {
        /// <inheritdoc />
        public IMutableBidirectionalGraph<TNode, TEdge> CreateBidirectionalGraph<TNode, TEdge>(bool allowParallelEdges) where TEdge : IEdge<TNode>
        {
            return new BidirectionalGraph<TNode, TEdge>(allowParallelEdges);
        }

        /// <inheritdoc />
        public IMutableUndirectedGraph<TNode, TEdge> CreateUndirectedGraph<TNode, TEdge>() where TEdge : IEdge<TNode>
        {
            return new UndirectedGraph<TNode, TEdge>(false);
        }
    }
}
