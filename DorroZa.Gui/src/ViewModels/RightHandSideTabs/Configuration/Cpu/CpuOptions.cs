/*
 * Defines the CPU limit modes, which have fixed numeric values, and the units in which a rate can
 * be expressed.
 */
namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Cpu
{
    public enum CpuLimitMode
    {
        /// <summary>
        /// Explicit values keep each mode's number stable even if the members are reordered.
        /// </summary>
        Auto = 0,
        Manual = 1,
        Disable = 2,
    }

    public enum CpuRateUnit
    {
        KiloBitsPerSecond,
        MegaBitsPerSecond,
        FramesPerSecond,
        KiloFramesPerSecond
    }
}
