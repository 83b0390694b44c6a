// Stands in for GraphX's VertexControl (GraphX is not served on NuGet): a control for one vertex, placed on
// the graph area by its top-left corner, dragged with the left mouse button while the area allows it, and
// passing its mouse presses on to the area's vertex events. Its look is the plain template in Themes/Generic.xaml.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GraphX.Controls.Models;

namespace GraphX.Controls
{
    public class VertexControl : Control
    {
        private readonly bool m_tracePositionChange;
        private Point? m_dragStart;
        private Point m_positionAtDragStart;

        static VertexControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VertexControl), new FrameworkPropertyMetadata(typeof(VertexControl)));
        }

        public VertexControl(object vertexData, bool tracePositionChange = true, bool bindToDataObject = true)
        {
            Vertex = vertexData;
            m_tracePositionChange = tracePositionChange;
            if (bindToDataObject)
                DataContext = vertexData;
        }

        public object Vertex { get; }

        internal GraphAreaBase RootArea { get; set; }

        /// <summary>Raised when SetPosition moves the vertex, if the control traces position changes.</summary>
        public event EventHandler<VertexPositionEventArgs> PositionChanged;

        /// <summary>The top-left corner on the graph area; round rounds it to whole units.</summary>
        public Point GetPosition(bool final = false, bool round = false)
        {
            var left = Canvas.GetLeft(this);
            var top = Canvas.GetTop(this);
            var position = new Point(double.IsNaN(left) ? 0 : left, double.IsNaN(top) ? 0 : top);
            return round ? new Point(Math.Round(position.X), Math.Round(position.Y)) : position;
        }

        public void SetPosition(Point pt, bool alsoFinal = true)
        {
            Canvas.SetLeft(this, pt.X);
            Canvas.SetTop(this, pt.Y);
            if (m_tracePositionChange)
                PositionChanged?.Invoke(this, new VertexPositionEventArgs(pt, this));
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            RootArea?.OnVertexSelected(new VertexSelectedEventArgs(this, e));
            if (e.ChangedButton != MouseButton.Left)
                return;
            // The press is the vertex's, so the zoom control behind it does not pan.
            e.Handled = true;
            if (RootArea != null && RootArea.VerticesDragEnabled && CaptureMouse())
            {
                m_dragStart = e.GetPosition(RootArea);
                m_positionAtDragStart = GetPosition();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (m_dragStart == null || RootArea == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            var offset = e.GetPosition(RootArea) - m_dragStart.Value;
            if (offset.X != 0 || offset.Y != 0)
                SetPosition(m_positionAtDragStart + offset);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.ChangedButton == MouseButton.Left && m_dragStart != null)
            {
                m_dragStart = null;
                ReleaseMouseCapture();
            }
            RootArea?.OnVertexMouseUp(new VertexSelectedEventArgs(this, e));
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            RootArea?.OnVertexDoubleClick(new VertexSelectedEventArgs(this, e));
        }
    }
}
