/*
 * Declares a bidirectional graph whose vertices are network node view models and whose edges are
 * connection view models, with QuikGraph's BidirectionalGraph member names and the vertex and edge
 * types fixed. Callers query in and out edges per vertex and change the graph through the Add,
 * Remove, Merge and Clear members. They observe changes through the five events.
 * AsBidirectionalGraph and Clone hand back the concrete QuikGraph type for code that needs it
 * instead of IGraph.
 */
using System;
using System.Collections.Generic;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
    /// <summary>
    /// Defines a bidirectional graph with no internal implementation so it can support our dual implementation with VertexCollection or ReferenceCountedHashSet.
    /// Note that many members are undocumented. These are basically just re-stating QuickGraph's BidirectionalGraph's API, which is adequately documented elsewhere.
    /// Other undocumented members are more obvious, such as the COllection/Add/Remove...
    /// </summary>
    public interface IGraph
    {
        bool ContainsVertex(INetworkNodeViewModel v);
        bool IsOutEdgesEmpty(INetworkNodeViewModel v);
        int OutDegree(INetworkNodeViewModel v);
        IEnumerable<IConnectionViewModel> OutEdges(INetworkNodeViewModel v);
        bool TryGetInEdges(INetworkNodeViewModel v, out IEnumerable<IConnectionViewModel> edges);
        bool TryGetOutEdges(INetworkNodeViewModel v, out IEnumerable<IConnectionViewModel> edges);
        /// <summary>
        /// The index selects a position in the vertex's out-edge list, so it pairs with OutDegree;
        /// a vertex with three out edges has positions 0, 1 and 2.
        /// </summary>
        IConnectionViewModel OutEdge(INetworkNodeViewModel v, int index);
        bool IsInEdgesEmpty(INetworkNodeViewModel v);
        int InDegree(INetworkNodeViewModel v);
        IEnumerable<IConnectionViewModel> InEdges(INetworkNodeViewModel v);
        IConnectionViewModel InEdge(INetworkNodeViewModel v, int index);
        /// <summary>
        /// Degree counts edges in both directions, so a vertex with two in edges and three out
        /// edges has degree 5.
        /// </summary>
        int Degree(INetworkNodeViewModel v);
        /// <summary>
        /// These overloads look edges up by endpoint pair rather than by edge instance. TryGetEdges
        /// can return several connections because parallel edges between one pair may be allowed.
        /// </summary>
        bool ContainsEdge(INetworkNodeViewModel source, INetworkNodeViewModel target);
        bool TryGetEdge(INetworkNodeViewModel source, INetworkNodeViewModel target, out IConnectionViewModel edge);
        bool TryGetEdges(INetworkNodeViewModel source, INetworkNodeViewModel target, out IEnumerable<IConnectionViewModel> edges);
        bool ContainsEdge(IConnectionViewModel edge);
        bool AddVertex(INetworkNodeViewModel v);

        /// <summary>
        /// Range and predicate members return an int count rather than a bool, so a caller can
        /// compare it with how many items it offered.
        /// </summary>
        int AddVertexRange(IEnumerable<INetworkNodeViewModel> vertices);

        bool RemoveVertex(INetworkNodeViewModel v);

        int RemoveVertexIf(QuikGraph.VertexPredicate<INetworkNodeViewModel> predicate);

        bool AddEdge(IConnectionViewModel e);

        int AddEdgeRange(IEnumerable<IConnectionViewModel> edges);

        /// <summary>
        /// AddVerticesAndEdge also adds whichever endpoint vertices of the edge are not yet
        /// present; AddEdge takes the edge alone.
        /// </summary>
        bool AddVerticesAndEdge(IConnectionViewModel e);

        int AddVerticesAndEdgeRange(IEnumerable<IConnectionViewModel> edges);

        bool RemoveEdge(IConnectionViewModel e);

        int RemoveEdgeIf(QuikGraph.EdgePredicate<INetworkNodeViewModel, IConnectionViewModel> predicate);

        int RemoveOutEdgeIf(INetworkNodeViewModel v, QuikGraph.EdgePredicate<INetworkNodeViewModel, IConnectionViewModel> predicate);

        int RemoveInEdgeIf(INetworkNodeViewModel v, QuikGraph.EdgePredicate<INetworkNodeViewModel, IConnectionViewModel> predicate);
        void ClearOutEdges(INetworkNodeViewModel v);

        void ClearInEdges(INetworkNodeViewModel v);


        void ClearEdges(INetworkNodeViewModel v);

        void TrimEdgeExcess();

        void Clear();

        /// <summary>
        /// The edge factory is needed because merging a vertex joins its in-neighbours to its
        /// out-neighbours with newly created edges.
        /// </summary>
        void MergeVertex(INetworkNodeViewModel v, QuikGraph.EdgeFactory<INetworkNodeViewModel, IConnectionViewModel> edgeFactory);

        void MergeVertexIf(QuikGraph.VertexPredicate<INetworkNodeViewModel> vertexPredicate, QuikGraph.EdgeFactory<INetworkNodeViewModel, IConnectionViewModel> edgeFactory);
        QuikGraph.BidirectionalGraph<INetworkNodeViewModel, IConnectionViewModel> Clone();
        int EdgeCapacity { get; set; }
        bool IsDirected { get; }
        bool AllowParallelEdges { get; }
        bool IsVerticesEmpty { get; }
        int VertexCount { get; }
        IEnumerable<INetworkNodeViewModel> Vertices { get; }
        bool IsEdgesEmpty { get; }
        int EdgeCount { get; }
        IEnumerable<IConnectionViewModel> Edges { get; }

        event QuikGraph.VertexAction<INetworkNodeViewModel> VertexAdded;
        event QuikGraph.VertexAction<INetworkNodeViewModel> VertexRemoved;
        event QuikGraph.EdgeAction<INetworkNodeViewModel, IConnectionViewModel> EdgeAdded;
        event QuikGraph.EdgeAction<INetworkNodeViewModel, IConnectionViewModel> EdgeRemoved;
        /// <summary>
        /// Cleared carries no vertex or edge argument, unlike the four events above it.
        /// </summary>
        event EventHandler Cleared;

        QuikGraph.BidirectionalGraph<INetworkNodeViewModel, IConnectionViewModel> AsBidirectionalGraph();

    }
}
