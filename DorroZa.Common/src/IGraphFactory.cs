/*
 * Creates mutable QuikGraph graphs: bidirectional, with parallel edges optionally allowed, or
 * undirected.
 */
using QuikGraph;

namespace DorroZa.Common
{
	public interface IGraphFactory
	{
		IMutableBidirectionalGraph<TNode, TEdge> CreateBidirectionalGraph<TNode, TEdge>(bool allowParallelEdges) where TEdge : IEdge<TNode>;
		IMutableUndirectedGraph<TNode, TEdge> CreateUndirectedGraph<TNode, TEdge>() where TEdge : IEdge<TNode>;
	}
}
