// Stands in for GraphX's GraphArea (GraphX is not served on NuGet): a Canvas that holds the vertex and
// edge controls of a QuikGraph graph, places the vertices where the logic core's layout puts them and
// raises the vertex mouse events. A plain stand-in for the renderer, not a rebuild of it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GraphX.Controls.Models;
using GraphX.PCL.Common.Enums;
using GraphX.PCL.Common.Interfaces;
using QuikGraph;

namespace GraphX.Controls
{
    public abstract class GraphAreaBase : Canvas
    {
        public IGraphControlFactory ControlFactory { get; set; }

        public event EventHandler<VertexSelectedEventArgs> VertexSelected;
        public event EventHandler<VertexSelectedEventArgs> VertexMouseUp;
        public event EventHandler<VertexSelectedEventArgs> VertexDoubleClick;

        /// <summary>Whether the user may drag vertices; SetVerticesDrag sets it.</summary>
        internal bool VerticesDragEnabled { get; set; }

        internal void OnVertexSelected(VertexSelectedEventArgs args) => VertexSelected?.Invoke(this, args);
        internal void OnVertexMouseUp(VertexSelectedEventArgs args) => VertexMouseUp?.Invoke(this, args);
        internal void OnVertexDoubleClick(VertexSelectedEventArgs args) => VertexDoubleClick?.Invoke(this, args);

        /// <summary>Bounds of all vertex controls in area coordinates; Rect.Empty when there are none.</summary>
        internal Rect ContentBounds()
        {
            return Children.OfType<VertexControl>()
                .Select(vc => new Rect(vc.GetPosition(), vc.RenderSize))
                .Aggregate(Rect.Empty, Rect.Union);
        }

        /// <summary>Edges are drawn from their vertices' places, so each arrange redraws them.</summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            var size = base.ArrangeOverride(arrangeSize);
            foreach (var edge in Children.OfType<EdgeControl>())
                edge.InvalidateVisual();
            return size;
        }
    }

    public class GraphArea<TVertex, TEdge, TGraph> : GraphAreaBase
        where TVertex : class, IGraphXVertex
        where TEdge : class, IGraphXEdge<TVertex>
        where TGraph : class, IMutableBidirectionalGraph<TVertex, TEdge>
    {
        private readonly Dictionary<TVertex, VertexControl> m_vertices = new Dictionary<TVertex, VertexControl>();
        private readonly Dictionary<TEdge, EdgeControl> m_edges = new Dictionary<TEdge, EdgeControl>();

        public IDictionary<TVertex, VertexControl> VertexList => m_vertices;

        public IDictionary<TEdge, EdgeControl> EdgesList => m_edges;

        public IGXLogicCore<TVertex, TEdge, TGraph> LogicCore { get; private set; }

        public void SetLogicCore(IGXLogicCore<TVertex, TEdge, TGraph> core)
        {
            LogicCore = core;
        }

        public void AddVertex(TVertex vertexData, VertexControl vertexControl, bool generateLabel = false)
        {
            m_vertices[vertexData] = vertexControl;
            vertexControl.RootArea = this;
            Children.Add(vertexControl);
        }

        public void AddEdge(TEdge edgeData, EdgeControl edgeControl, bool generateLabel = false)
        {
            m_edges[edgeData] = edgeControl;
            Children.Add(edgeControl);
        }

        public void RemoveEdge(TEdge edgeData, bool removeEdgeFromDataGraph = false)
        {
            if (m_edges.TryGetValue(edgeData, out var edgeControl))
            {
                m_edges.Remove(edgeData);
                Children.Remove(edgeControl);
            }

            if (removeEdgeFromDataGraph)
                LogicCore?.Graph.RemoveEdge(edgeData);
        }

        public void RemoveVertex(TVertex vertexData, bool removeVertexFromDataGraph = false)
        {
            if (m_vertices.TryGetValue(vertexData, out var vertexControl))
            {
                m_vertices.Remove(vertexData);
                Children.Remove(vertexControl);
                vertexControl.RootArea = null;
            }

            if (removeVertexFromDataGraph)
                LogicCore?.Graph.RemoveVertex(vertexData);
        }

        /// <summary>
        /// Removes the vertex and the controls of its edges of the given direction, as the graph area
        /// shows them.
        /// </summary>
        public void RemoveVertexAndEdges(TVertex vertexData, EdgesType eType = EdgesType.All, bool removeEdgesFromDataGraph = true, bool removeVertexFromDataGraph = true)
        {
            var edges = m_edges.Keys
                .Where(e => (eType != EdgesType.Out && Equals(e.Target, vertexData)) || (eType != EdgesType.In && Equals(e.Source, vertexData)))
                .ToList();
            foreach (var edge in edges)
                RemoveEdge(edge, removeEdgesFromDataGraph);
            RemoveVertex(vertexData, removeVertexFromDataGraph);
        }

        public void RemoveAllVertices(bool removeVerticesFromDataGraph = false)
        {
            foreach (var vertex in m_vertices.Keys.ToList())
                RemoveVertex(vertex, removeVerticesFromDataGraph);
        }

        public void RemoveAllEdges(bool removeEdgesFromDataGraph = false)
        {
            foreach (var edge in m_edges.Keys.ToList())
                RemoveEdge(edge, removeEdgesFromDataGraph);
        }

        /// <summary>Removes every control; clearLogicCore also empties the data graph, disposeLogicCore drops the core.</summary>
        public void ClearLayout(bool removeCustomObjects = true, bool clearLogicCore = false, bool disposeLogicCore = false)
        {
            RemoveAllEdges();
            RemoveAllVertices();
            if (removeCustomObjects)
                Children.Clear();
            if (clearLogicCore)
                LogicCore?.Graph.Clear();
            if (disposeLogicCore)
                LogicCore = null;
        }

        /// <summary>
        /// Lays the graph out again with the logic core's algorithm and moves each vertex control there.
        /// </summary>
        public void RelayoutGraph(bool generateAllEdges = false)
        {
            if (LogicCore == null)
                return;

            var sizes = new Dictionary<TVertex, Measure.Size>();
            foreach (var item in m_vertices)
            {
                item.Value.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                sizes[item.Key] = new Measure.Size(item.Value.DesiredSize.Width, item.Value.DesiredSize.Height);
            }

            foreach (var position in LogicCore.Compute(sizes))
            {
                if (m_vertices.TryGetValue(position.Key, out var vertexControl))
                    vertexControl.SetPosition(new Point(position.Value.X, position.Value.Y));
            }

            UpdateAllEdges();
        }

        /// <summary>Sets whether vertices can be dragged, for the vertices there now and those added later.</summary>
        public void SetVerticesDrag(bool isEnabled, bool updateEdgesOnMove = false)
        {
            VerticesDragEnabled = isEnabled;
        }

        public void ShowAllEdgesArrows(bool isEnabled = true)
        {
            foreach (var edgeControl in m_edges.Values)
                edgeControl.ShowArrows = isEnabled;
        }

        public void UpdateAllEdges(bool performFullUpdate = false)
        {
            foreach (var edgeControl in m_edges.Values)
                edgeControl.InvalidateVisual();
        }
    }
}
