/*
 * Edge control for logical network graphs; it adds nothing to GraphX's EdgeControl and only
 * forwards its constructor arguments to the base.
 */
using System.Windows;
using GraphX.Controls;

namespace DorroZa.Gui.View.LogicalNetwork
{
    public class ConnectionEdgeControl : EdgeControl
    {
        public ConnectionEdgeControl(
            VertexControl source,
            VertexControl target,
            object edge,
            bool showLabels = false,
            bool showArrows = true)
            : base(source, target, edge, showLabels, showArrows)
        {

        }
    }
}
