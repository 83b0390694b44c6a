// Stands in for GraphX's logic core and algorithm parameters (GraphX is not served on NuGet). The layouts
// and the FSA overlap removal hand on to GraphShape's algorithms over the QuikGraph graph; the FR layouts
// move vertices that share a point apart, where GraphShape's FR would give NaN positions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GraphShape.Algorithms.Layout;
using GraphShape.Algorithms.OverlapRemoval;
using GraphX.PCL.Common.Enums;
using GraphX.PCL.Common.Interfaces;
using QuikGraph;
using GSPoint = GraphShape.Point;
using GSRect = GraphShape.Rect;
using GSSize = GraphShape.Size;

namespace GraphX.PCL.Logic.Algorithms.LayoutAlgorithms
{
    public class KKLayoutParameters : GraphShape.Algorithms.Layout.KKLayoutParameters
    {
    }
}

namespace GraphX.PCL.Logic.Algorithms.OverlapRemoval
{
    public class OverlapRemovalParameters : GraphShape.Algorithms.OverlapRemoval.OverlapRemovalParameters
    {
    }
}

namespace GraphX.PCL.Logic.Models
{
    using GraphX.PCL.Logic.Algorithms.OverlapRemoval;

    public class AlgorithmFactory
    {
        public ILayoutParameters CreateLayoutParameters(LayoutAlgorithmTypeEnum algorithmType)
        {
            switch (algorithmType)
            {
                case LayoutAlgorithmTypeEnum.KK: return new Algorithms.LayoutAlgorithms.KKLayoutParameters();
                case LayoutAlgorithmTypeEnum.FR: return new FreeFRLayoutParameters();
                case LayoutAlgorithmTypeEnum.BoundedFR: return new BoundedFRLayoutParameters();
                case LayoutAlgorithmTypeEnum.LinLog: return new LinLogLayoutParameters();
                case LayoutAlgorithmTypeEnum.ISOM: return new ISOMLayoutParameters();
                case LayoutAlgorithmTypeEnum.EfficientSugiyama: return new SugiyamaLayoutParameters();
                case LayoutAlgorithmTypeEnum.CompoundFDP: return new CompoundFDPLayoutParameters();
                case LayoutAlgorithmTypeEnum.Circular: return new CircularLayoutParameters();
                default: return new SimpleTreeLayoutParameters();
            }
        }

        /// <summary>Both FSA and None get gap parameters, which the caller sets either way.</summary>
        public IOverlapRemovalParameters CreateOverlapRemovalParameters(OverlapRemovalAlgorithmTypeEnum algorithmType)
        {
            return new Algorithms.OverlapRemoval.OverlapRemovalParameters();
        }
    }

    public class GXLogicCore<TVertex, TEdge, TGraph> : IGXLogicCore<TVertex, TEdge, TGraph>
        where TVertex : class, IGraphXVertex
        where TEdge : class, IGraphXEdge<TVertex>
        where TGraph : class, IMutableBidirectionalGraph<TVertex, TEdge>
    {
        private LayoutAlgorithmTypeEnum m_defaultLayoutAlgorithm;

        public GXLogicCore(TGraph graph)
        {
            Graph = graph;
        }

        public TGraph Graph { get; set; }

        public AlgorithmFactory AlgorithmFactory { get; } = new AlgorithmFactory();

        /// <summary>
        /// Choosing a layout algorithm drops an external layout set before, so the choice takes effect.
        /// </summary>
        public LayoutAlgorithmTypeEnum DefaultLayoutAlgorithm
        {
            get => m_defaultLayoutAlgorithm;
            set
            {
                m_defaultLayoutAlgorithm = value;
                ExternalLayoutAlgorithm = null;
            }
        }

        public ILayoutParameters DefaultLayoutAlgorithmParams { get; set; }
        public OverlapRemovalAlgorithmTypeEnum DefaultOverlapRemovalAlgorithm { get; set; }
        public IOverlapRemovalParameters DefaultOverlapRemovalAlgorithmParams { get; set; }
        public EdgeRoutingAlgorithmTypeEnum DefaultEdgeRoutingAlgorithm { get; set; }
        public bool AsyncAlgorithmCompute { get; set; }
        public IExternalLayout<TVertex, TEdge> ExternalLayoutAlgorithm { get; set; }

        public IDictionary<TVertex, Measure.Point> Compute(IDictionary<TVertex, Measure.Size> vertexSizes)
        {
            var sizes = Graph.Vertices.ToDictionary(v => v, v => vertexSizes.TryGetValue(v, out var s) ? new GSSize(s.Width, s.Height) : new GSSize());
            IDictionary<TVertex, GSPoint> centres;
            if (ExternalLayoutAlgorithm != null)
            {
                ExternalLayoutAlgorithm.Compute(CancellationToken.None);
                centres = ExternalLayoutAlgorithm.VertexPositions.ToDictionary(p => p.Key, p => new GSPoint(p.Value.X, p.Value.Y));
            }
            else
            {
                // Layouts start from distinct points on a circle with x, y >= 0, where GraphShape's FR layouts keep
                // every vertex; the stand-in's own BoundedFR area is the square around that circle.
                var vertices = Graph.Vertices.ToList();
                var radius = 16.0 * vertices.Count;
                var start = vertices.Select((v, i) => new { v, angle = 2 * Math.PI * i / vertices.Count })
                    .ToDictionary(a => a.v, a => new GSPoint(radius + radius * Math.Cos(a.angle), radius + radius * Math.Sin(a.angle)));
                // The radius grows by 16 per vertex, so five vertices start on a circle of radius
                // 80 centred at (80, 80), and a BoundedFR run without its own parameters gets a
                // 160 by 160 area.
                var algorithm = CreateLayoutAlgorithm(start, sizes, 2 * radius);
                algorithm.Compute();
                centres = algorithm.VerticesPositions;
            }

            // An external layout's positions for vertices that are not in Graph are dropped here,
            // because they have no size to centre a rectangle on.
            IDictionary<TVertex, GSRect> rectangles = centres
                .Where(p => sizes.ContainsKey(p.Key))
                .ToDictionary(p => p.Key, p => new GSRect(p.Value.X - sizes[p.Key].Width / 2, p.Value.Y - sizes[p.Key].Height / 2, sizes[p.Key].Width, sizes[p.Key].Height));
            if (DefaultOverlapRemovalAlgorithm == OverlapRemovalAlgorithmTypeEnum.FSA)
            {
                var overlapRemoval = new FSAAlgorithm<TVertex>(rectangles, DefaultOverlapRemovalAlgorithmParams ?? new OverlapRemovalParameters());
                overlapRemoval.Compute();
                rectangles = overlapRemoval.Rectangles;
            }

            return rectangles.ToDictionary(r => r.Key, r => new Measure.Point(r.Value.X, r.Value.Y));
        }

        private ILayoutAlgorithm<TVertex, TEdge, TGraph> CreateLayoutAlgorithm(IDictionary<TVertex, GSPoint> start, IDictionary<TVertex, GSSize> sizes, double side)
        {
            var parameters = DefaultLayoutAlgorithmParams;
            switch (DefaultLayoutAlgorithm)
            {
                case LayoutAlgorithmTypeEnum.KK:
                    return new KKLayoutAlgorithm<TVertex, TEdge, TGraph>(Graph, start, parameters as GraphShape.Algorithms.Layout.KKLayoutParameters ?? new GraphShape.Algorithms.Layout.KKLayoutParameters());
                case LayoutAlgorithmTypeEnum.FR:
                    return new FRLayout(Graph, start, parameters as FreeFRLayoutParameters ?? new FreeFRLayoutParameters());
                case LayoutAlgorithmTypeEnum.BoundedFR:
                    return new FRLayout(Graph, start, parameters as BoundedFRLayoutParameters ?? new BoundedFRLayoutParameters { Width = side, Height = side });
                case LayoutAlgorithmTypeEnum.LinLog:
                    return new LinLogLayoutAlgorithm<TVertex, TEdge, TGraph>(Graph, start, parameters as LinLogLayoutParameters ?? new LinLogLayoutParameters());
                case LayoutAlgorithmTypeEnum.ISOM:
                    return new ISOMLayoutAlgorithm<TVertex, TEdge, TGraph>(Graph, start, parameters as ISOMLayoutParameters ?? new ISOMLayoutParameters());
                case LayoutAlgorithmTypeEnum.EfficientSugiyama:
                    return new SugiyamaLayoutAlgorithm<TVertex, TEdge, TGraph>(Graph, start, sizes, parameters as SugiyamaLayoutParameters ?? new SugiyamaLayoutParameters());
                case LayoutAlgorithmTypeEnum.CompoundFDP:
                    return new CompoundFDPLayoutAlgorithm<TVertex, TEdge, TGraph>(Graph, start, sizes, new Dictionary<TVertex, GraphShape.Thickness>(), new Dictionary<TVertex, CompoundVertexInnerLayoutType>(), parameters as CompoundFDPLayoutParameters ?? new CompoundFDPLayoutParameters());
                case LayoutAlgorithmTypeEnum.Circular:
                    return new CircularLayoutAlgorithm<TVertex, TEdge, TGraph>(Graph, start, sizes, parameters as CircularLayoutParameters ?? new CircularLayoutParameters());
                default:
                    return new SimpleTreeLayoutAlgorithm<TVertex, TEdge, TGraph>(Graph, start, sizes, parameters as SimpleTreeLayoutParameters ?? new SimpleTreeLayoutParameters());
            }
        }

        /// <summary>
        /// GraphShape's FR layout clamps each vertex into its area (x, y >= 0, BoundedFR also up to Width and Height),
        /// so vertices pushed into a corner land on one point; its repulsion divides their zero distance vector by
        /// double.Epsilon as a product with 1 / double.Epsilon = infinity, and 0 * infinity makes every position NaN
        /// from the next iteration on. This FR layout moves vertices that share a point apart after each iteration.
        /// </summary>
        private sealed class FRLayout : FRLayoutAlgorithm<TVertex, TEdge, TGraph>
        {
            public FRLayout(TGraph graph, IDictionary<TVertex, GSPoint> start, FRLayoutParametersBase parameters)
                : base(graph, start, parameters)
            {
            }

            /// <summary>
            /// Returning true makes the base layout call OnIterationEnded after each iteration;
            /// that override is where shared points are split.
            /// </summary>
            public override bool ReportOnIterationEndNeeded => true;

            protected override void OnIterationEnded(ILayoutIterationEventArgs<TVertex> args)
            {
                // Vertices on the same point are moved diagonally one unit apart: three vertices
                // all at (5, 5) become (5, 5), (6, 6) and (7, 7).
                foreach (var shared in VerticesPositions.GroupBy(p => p.Value).Where(g => g.Count() > 1).ToList())
                {
                    var offset = 0;
                    foreach (var vertex in shared.Select(p => p.Key))
                        VerticesPositions[vertex] = new GSPoint(shared.Key.X + offset, shared.Key.Y + offset++);
                }

                // The base call comes after the split, so whatever it reports already sees the
                // moved positions.
                base.OnIterationEnded(args);
            }
        }
    }
}
