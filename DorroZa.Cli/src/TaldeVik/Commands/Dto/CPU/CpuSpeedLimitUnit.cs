namespace DorroZa.Cli.TaldeVik.Commands.Dto.CPU
{
    /// <summary>
    /// Unit of the port speed limit.
    /// </summary>
    public enum CpuSpeedLimitUnit
    {
        /// <summary>
        /// Frames per second
        /// </summary>
        FramesPerSecond = 0,

        /// <summary>
        /// Kilo frames per second
        /// </summary>
        KiloFramesPerSecond = 1,

        /// <summary>
        /// Kilo bits per second
        /// </summary>
        KiloBitsPerSecond = 2,

        /// <summary>
        /// Mega bits per second
        /// </summary>
        MegaBitsPerSecond = 3,
    }
}
