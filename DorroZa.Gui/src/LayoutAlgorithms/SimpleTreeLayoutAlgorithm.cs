/*
 * Adapts GraphShape's simple tree layout to the GraphX external-layout interface. Compute converts
 * the GraphX sizes and start positions into GraphShape types and runs the GraphShape algorithm on
 * the same graph with the stored parameters. It then converts the resulting positions back into a
 * fresh dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GraphX.Measure;
using GraphX.PCL.Common.Interfaces;
using QuikGraph;

namespace DorroZa.Gui.LayoutAlgorithms
{
    /// <summary>
    /// Lays the graph out as a tree with GraphShape's tree layout, which spans the graph first, so
    /// meshed networks are drawn too. VertexPositions holds each vertex's centre.
    /// </summary>
    public class SimpleTreeLayoutAlgorithm<TVertex, TEdge, TGraph> : IExternalLayout<TVertex, TEdge>
        where TVertex : class
        where TEdge : IEdge<TVertex>
        where TGraph : IBidirectionalGraph<TVertex, TEdge>
    {
        private readonly TGraph m_graph;
        /// <summary>
        /// This may be null, in which case the GraphShape algorithm is given no start positions.
        /// </summary>
        private readonly IDictionary<TVertex, Point> m_startPositions;
        private readonly IDictionary<TVertex, Size> m_vertexSizes;
        private readonly SimpleTreeLayoutParameters m_parameters;

        /// <summary>
        /// vertexPositions may be null; vertices without a size count as points.
        /// </summary>
        public SimpleTreeLayoutAlgorithm(TGraph graph, IDictionary<TVertex, Point> vertexPositions, IDictionary<TVertex, Size> vertexSizes,
                                         SimpleTreeLayoutParameters parameters)
        {
            if (graph == null) throw new ArgumentNullException(nameof(graph));

            m_graph = graph;
            m_startPositions = vertexPositions;
            // The dictionary is empty when no sizes are given, so every vertex becomes a zero-size
            // point.
            m_vertexSizes = vertexSizes ?? new Dictionary<TVertex, Size>();
            // Default parameters are used when none are given.
            m_parameters = parameters ?? new SimpleTreeLayoutParameters();
        }

        /// <summary>
        /// The dictionary is empty until Compute has run, and each run replaces it rather than
        /// updating it.
        /// </summary>
        public IDictionary<TVertex, Point> VertexPositions { get; private set; } = new Dictionary<TVertex, Point>();

        public void Compute(CancellationToken cancellationToken)
        {
            // The token is checked only here, before the conversion and the layout start.
            cancellationToken.ThrowIfCancellationRequested();
            // A size is built for every vertex of the graph, with a zero Size for any vertex
            // missing from m_vertexSizes; entries for vertices not in the graph are dropped.
            var sizes = m_graph.Vertices.ToDictionary(v => v, v => m_vertexSizes.TryGetValue(v, out var s) ? new GraphShape.Size(s.Width, s.Height) : new GraphShape.Size());
            var start = m_startPositions?.ToDictionary(p => p.Key, p => new GraphShape.Point(p.Value.X, p.Value.Y));
            var algorithm = new GraphShape.Algorithms.Layout.SimpleTreeLayoutAlgorithm<TVertex, TEdge, TGraph>(m_graph, start, sizes, m_parameters);
            algorithm.Compute();
            // Positions are copied out of GraphShape's Point type into GraphX's.
            VertexPositions = algorithm.VerticesPositions.ToDictionary(p => p.Key, p => new Point(p.Value.X, p.Value.Y));
        }
    }
}
