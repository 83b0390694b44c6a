/*
 * Lists two ways of projecting VLAN ports: by port type alone, or by type and slot.
 */
namespace DorroZa.Gui.View.RightHandSideTabs.Configuration.Vlan
{
    public enum PortProjectionMode
    {
        PerType,
        PerTypeAndSlot,
    }
}
