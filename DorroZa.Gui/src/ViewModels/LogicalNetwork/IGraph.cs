/*
 * Graph of logical-network node view models joined by connection view models, declared with the
 * member set of QuikGraph's BidirectionalGraph, so both incoming and outgoing edges of a node can
 * be queried. Mutators return a bool or a count of affected items, and events report vertex and
 * edge changes. Clone and AsBidirectionalGraph return the concrete QuikGraph type for code that
 * needs the library directly.
 */
using System;
using System.Collections.Generic;
using QuikGraph;

namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
    public interface IGraph
    {
        bool ContainsVertex(INodeViewModel v);
        bool IsOutEdgesEmpty(INodeViewModel v);
        int OutDegree(INodeViewModel v);
        IEnumerable<IConnectionViewModel> OutEdges(INodeViewModel v);
        /// <summary>
        /// The Try forms report a missing vertex through the bool result, so no ContainsVertex
        /// check is needed first.
        /// </summary>
        bool TryGetInEdges(INodeViewModel v, out IEnumerable<IConnectionViewModel> edges);
        bool TryGetOutEdges(INodeViewModel v, out IEnumerable<IConnectionViewModel> edges);
        IConnectionViewModel OutEdge(INodeViewModel v, int index);
        bool IsInEdgesEmpty(INodeViewModel v);
        int InDegree(INodeViewModel v);
        IEnumerable<IConnectionViewModel> InEdges(INodeViewModel v);
        IConnectionViewModel InEdge(INodeViewModel v, int index);
        int Degree(INodeViewModel v);
        bool ContainsEdge(INodeViewModel source, INodeViewModel target);
        bool TryGetEdge(INodeViewModel source, INodeViewModel target, out IConnectionViewModel edge);
        bool TryGetEdges(INodeViewModel source, INodeViewModel target, out IEnumerable<IConnectionViewModel> edges);
        bool ContainsEdge(IConnectionViewModel edge);
        bool AddVertex(INodeViewModel v);
        int AddVertexRange(IEnumerable<INodeViewModel> vertices);
        bool RemoveVertex(INodeViewModel v);
        /// <summary>
        /// Predicate forms return how many items were removed; in QuikGraph, removing a vertex also
        /// removes its incident edges.
        /// </summary>
        int RemoveVertexIf(VertexPredicate<INodeViewModel> predicate);
        bool AddEdge(IConnectionViewModel e);
        int AddEdgeRange(IEnumerable<IConnectionViewModel> edges);
        /// <summary>
        /// In QuikGraph, this form adds any missing endpoints before the edge, unlike AddEdge.
        /// </summary>
        bool AddVerticesAndEdge(IConnectionViewModel e);
        int AddVerticesAndEdgeRange(IEnumerable<IConnectionViewModel> edges);
        bool RemoveEdge(IConnectionViewModel e);
        int RemoveEdgeIf(EdgePredicate<INodeViewModel, IConnectionViewModel> predicate);
        int RemoveOutEdgeIf(INodeViewModel v, EdgePredicate<INodeViewModel, IConnectionViewModel> predicate);
        int RemoveInEdgeIf(INodeViewModel v, EdgePredicate<INodeViewModel, IConnectionViewModel> predicate);
        void ClearOutEdges(INodeViewModel v);
        void ClearInEdges(INodeViewModel v);
        void ClearEdges(INodeViewModel v);
        void TrimEdgeExcess();
        void Clear();
        /// <summary>
        /// In QuikGraph, merging removes v and uses edgeFactory to join each in-edge source to each
        /// out-edge target, for example A-&gt;v-&gt;B becomes A-&gt;B.
        /// </summary>
        void MergeVertex(INodeViewModel v, EdgeFactory<INodeViewModel, IConnectionViewModel> edgeFactory);
        void MergeVertexIf(VertexPredicate<INodeViewModel> vertexPredicate, EdgeFactory<INodeViewModel, IConnectionViewModel> edgeFactory);
        /// <summary>
        /// Both Clone and AsBidirectionalGraph return the concrete QuikGraph graph type, not
        /// IGraph.
        /// </summary>
        BidirectionalGraph<INodeViewModel, IConnectionViewModel> Clone();

        int EdgeCapacity { get; set; }
        bool IsDirected { get; }
        bool AllowParallelEdges { get; }
        bool IsVerticesEmpty { get; }
        int VertexCount { get; }
        IEnumerable<INodeViewModel> Vertices { get; }
        bool IsEdgesEmpty { get; }
        int EdgeCount { get; }
        IEnumerable<IConnectionViewModel> Edges { get; }

        event VertexAction<INodeViewModel> VertexAdded;
        event VertexAction<INodeViewModel> VertexRemoved;
        event EdgeAction<INodeViewModel, IConnectionViewModel> EdgeAdded;
        event EdgeAction<INodeViewModel, IConnectionViewModel> EdgeRemoved;
        event EventHandler Cleared;

        BidirectionalGraph<INodeViewModel, IConnectionViewModel> AsBidirectionalGraph();
    }
}
