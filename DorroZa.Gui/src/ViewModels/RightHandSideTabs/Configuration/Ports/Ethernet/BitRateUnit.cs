/*
 * Lists bit-rate units for Ethernet port settings, from kilobits to gigabits per second.
 */
namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Ethernet
{
    public enum BitRateUnit
    {
        KiloBitsPerSecond,
        MegaBitsPerSecond,
        GigaBitsPerSecond,
    }
}
