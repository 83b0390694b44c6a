using GraphX.Controls;

namespace DorroZa.Gui.View.PhysicalNetwork
{
    /// <summary>
    /// Common base for connection edges. ConnectionInfoButton finds it among its parents to compare
    /// the end positions.
    /// </summary>
    public abstract class ConnectionEdgeControl : EdgeControl
    {
        protected ConnectionEdgeControl()
        {
        }

        protected ConnectionEdgeControl(VertexControl source, VertexControl target, object edge, bool showLabels = false,
            bool showArrows = true)
            : base(source, target, edge, showLabels, showArrows)
        {
        }
    }
}
