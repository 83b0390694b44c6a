/*
 * Edge control for aggregate port connections. It adds nothing to ConnectionEdgeControl, and both
 * constructors pass every argument straight to the base.
 */
using GraphX.Controls;

namespace DorroZa.Gui.View.PhysicalNetwork
{
    public class AggregatePortEdgeControl : ConnectionEdgeControl
    {
        public AggregatePortEdgeControl()
            : base()
        {
        }

        public AggregatePortEdgeControl(VertexControl source, VertexControl target, object edge, bool showLabels = false,
            bool showArrows = true)
            : base(source, target, edge, showLabels, showArrows)
        {
        }
    }
}
