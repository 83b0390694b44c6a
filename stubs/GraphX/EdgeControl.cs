// Stands in for GraphX's EdgeControl (GraphX is not served on NuGet): draws its edge as a straight line
// between the centres of its two vertex controls on the graph area. A plain stand-in for the renderer.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GraphX.Controls
{
    public class EdgeControl : Control
    {
        private static readonly Pen LinePen = CreatePen();

        public EdgeControl()
        {
        }

        public EdgeControl(VertexControl source, VertexControl target, object edge, bool showLabels = false, bool showArrows = true)
        {
            Source = source;
            Target = target;
            Edge = edge;
            DataContext = edge;
            ShowArrows = showArrows;
        }

        public VertexControl Source { get; set; }
        public VertexControl Target { get; set; }
        public object Edge { get; set; }
        public bool ShowArrows { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (Source == null || Target == null)
                return;
            // The edge lies at the area's origin, so area coordinates are its own.
            drawingContext.DrawLine(LinePen, Centre(Source), Centre(Target));
        }

        private static Point Centre(VertexControl vc)
        {
            var position = vc.GetPosition();
            return new Point(position.X + vc.ActualWidth / 2, position.Y + vc.ActualHeight / 2);
        }

        private static Pen CreatePen()
        {
            var pen = new Pen(Brushes.Gray, 1.5);
            pen.Freeze();
            return pen;
        }
    }
}
