using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using GraphX.Measure;
using GraphX.PCL.Common.Interfaces;
using QuikGraph;
using DorroZa.Gui.ViewModels.PhysicalNetwork;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.LayoutAlgorithms
{
    /// <summary>
    /// Places the physical network's nodes on a circle, clockwise in the order of their IP
    /// addresses: the node of this PC first, then the devices by address, then nodes without one.
    /// VertexPositions holds each vertex's centre.
    /// </summary>
    public class IPAddressOrderedCircularLayout : IExternalLayout<INetworkNodeViewModel, IConnectionViewModel>
    {
        private readonly IBidirectionalGraph<INetworkNodeViewModel, IConnectionViewModel> m_graph;
        private readonly IDictionary<INetworkNodeViewModel, Point> m_startPositions;
        private readonly IDictionary<INetworkNodeViewModel, Size> m_vertexSizes;
        private readonly IPAddressOrderedCircularLayoutParameters m_parameters;

        /// <summary>
        /// vertexPositions may be null; vertices without a size count as points.
        /// </summary>
        public IPAddressOrderedCircularLayout(IBidirectionalGraph<INetworkNodeViewModel, IConnectionViewModel> graph,
                                              IDictionary<INetworkNodeViewModel, Point> vertexPositions,
                                              IDictionary<INetworkNodeViewModel, Size> vertexSizes,
                                              IPAddressOrderedCircularLayoutParameters parameters)
        {
            if (graph == null) throw new ArgumentNullException(nameof(graph));

            m_graph = graph;
            m_startPositions = vertexPositions;
            m_vertexSizes = vertexSizes ?? new Dictionary<INetworkNodeViewModel, Size>();
            m_parameters = parameters ?? new IPAddressOrderedCircularLayoutParameters();
        }

        public IDictionary<INetworkNodeViewModel, Point> VertexPositions { get; private set; } = new Dictionary<INetworkNodeViewModel, Point>();

        public void Compute(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // GraphShape's circular layout goes round in the graph's vertex order, so the vertices
            // are copied into a graph in address order.
            var ordered = new BidirectionalGraph<INetworkNodeViewModel, IConnectionViewModel>(true);
            ordered.AddVertexRange(m_graph.Vertices.OrderBy(Rank).ThenBy(AddressKey, StringComparer.Ordinal));
            ordered.AddEdgeRange(m_graph.Edges);

            var sizes = ordered.Vertices.ToDictionary(v => v, v => m_vertexSizes.TryGetValue(v, out var s) ? new GraphShape.Size(s.Width, s.Height) : new GraphShape.Size());
            var start = m_startPositions?.ToDictionary(p => p.Key, p => new GraphShape.Point(p.Value.X, p.Value.Y));
            var algorithm = new GraphShape.Algorithms.Layout.CircularLayoutAlgorithm<INetworkNodeViewModel, IConnectionViewModel, BidirectionalGraph<INetworkNodeViewModel, IConnectionViewModel>>(ordered, start, sizes, m_parameters);
            algorithm.Compute();
            VertexPositions = algorithm.VerticesPositions.ToDictionary(p => p.Key, p => new Point(p.Value.X, p.Value.Y));
        }

        private static int Rank(INetworkNodeViewModel vertex)
        {
            if (vertex.NodeModel is IDorroZaNode) return 0;
            return GetAddress(vertex) != null ? 1 : 2;
        }

        /// <summary>
        /// The address bytes as fixed-width hex, so comparing the keys as text compares the
        /// addresses as numbers.
        /// </summary>
        private static string AddressKey(INetworkNodeViewModel vertex)
        {
            var address = GetAddress(vertex);
            return address == null ? "" : string.Concat(address.GetAddressBytes().Select(b => b.ToString("x2")));
        }

        private static IPAddress GetAddress(INetworkNodeViewModel vertex)
        {
            return (vertex.NodeModel as IDeviceNode)?.IPAddress;
        }
    }
}
