/*
 * Subclasses GraphX's ZoomControl and adds no members of its own.
 */
namespace DorroZa.Gui.View.LogicalNetwork
{
    public class ZoomControl : GraphX.Controls.ZoomControl
    {
    }
}
