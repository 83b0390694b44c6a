/*
 * Subclasses GraphX's ConnectionEdgeControl for the physical network graph without adding
 * behaviour; both constructors pass their arguments straight through to the base class.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using GraphX.Controls;
using GraphX.Controls.Models;

namespace DorroZa.Gui.View.PhysicalNetwork
{
    public class DorroZaEdgeControl : ConnectionEdgeControl
    {
        public DorroZaEdgeControl()
        {
        }

        public DorroZaEdgeControl(VertexControl source, VertexControl target, object edge, bool showLabels = false, bool showArrows = true)
            : base(source, target, edge, showLabels, showArrows)
        {
        }

    }
}
