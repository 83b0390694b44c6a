/*
 * Defines how a port belongs to a VLAN: not at all, tagged, or untagged.
 */
namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Vlan
{
    public enum PortMode { None = 0, Tagged = 1, Untagged = 2 }
}
