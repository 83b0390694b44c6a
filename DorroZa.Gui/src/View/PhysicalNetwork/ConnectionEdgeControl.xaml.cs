using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GraphX.Controls;

namespace DorroZa.Gui.View.PhysicalNetwork
{
    /// <summary>
    /// Common base for connection edges: the line with a ConnectionInfoButton halfway along it
    /// (ConnectionEdgeControl.xaml). The button finds it among its parents to compare the end positions.
    /// </summary>
    public abstract partial class ConnectionEdgeControl : EdgeControl
    {
        protected ConnectionEdgeControl()
        {
            InitializeComponent();
        }

        protected ConnectionEdgeControl(VertexControl source, VertexControl target, object edge, bool showLabels = false,
            bool showArrows = true)
            : base(source, target, edge, showLabels, showArrows)
        {
            InitializeComponent();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            var button = GetTemplateChild("InfoButton") as FrameworkElement;
            if (button == null || Source == null || Target == null)
                return;
            Point source = Source.GetPosition(), target = Target.GetPosition();
            Canvas.SetLeft(button, (source.X + target.X + (Source.ActualWidth + Target.ActualWidth) / 2 - button.ActualWidth) / 2);
            Canvas.SetTop(button, (source.Y + target.Y + (Source.ActualHeight + Target.ActualHeight) / 2 - button.ActualHeight) / 2);
        }
    }
}
