/*
 * Lists frame-rate units for Ethernet port settings, from frames to megaframes per second.
 */
namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Ethernet
{
    public enum FrameRateUnit
    {
        FramesPerSecond,
        KiloFramesPerSecond,
        MegaFramesPerSecond
    }
}
