// Stands in for GraphX's GraphX.Controls.Models (GraphX is not served on NuGet): the event arguments the
// graph area and zoom control raise, and the factory the views supply to make vertex and edge controls.
using System;
using System.Windows;
using System.Windows.Input;

namespace GraphX.Controls.Models
{
    public class VertexSelectedEventArgs : EventArgs
    {
        public VertexSelectedEventArgs(VertexControl vc, MouseButtonEventArgs e)
        {
            VertexControl = vc;
            MouseArgs = e;
        }

        public VertexControl VertexControl { get; }
        public MouseButtonEventArgs MouseArgs { get; }
    }

    public class VertexPositionEventArgs : EventArgs
    {
        public VertexPositionEventArgs(Point position, VertexControl vc)
        {
            Position = position;
            VertexControl = vc;
        }

        public Point Position { get; }
        public VertexControl VertexControl { get; }
    }

    public class AreaSelectedEventArgs : EventArgs
    {
        public AreaSelectedEventArgs(Rect rectangle)
        {
            Rectangle = rectangle;
        }

        public Rect Rectangle { get; }
    }

    public interface IGraphControlFactory
    {
        EdgeControl CreateEdgeControl(VertexControl source, VertexControl target, object edge, bool showLabels = false, bool showArrows = true, Visibility visibility = Visibility.Visible);
        VertexControl CreateVertexControl(object vertexData);
        GraphAreaBase FactoryRootArea { get; set; }
    }
}
