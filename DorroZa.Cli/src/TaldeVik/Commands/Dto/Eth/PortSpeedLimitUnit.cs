namespace DorroZa.Cli.TaldeVik.Commands.Dto.Eth
{
    /// <summary>
    /// Unit of the port speed limit.
    /// </summary>
    public enum PortSpeedLimitUnit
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
        /// Mega frames per second
        /// </summary>
        MegaFramesPerSecond = 2,

        /// <summary>
        /// Kilo bits per second
        /// </summary>
        KiloBitsPerSecond = 3,

        /// <summary>
        /// Mega bits per second
        /// </summary>
        MegaBitsPerSecond = 4,

        /// <summary>
        /// Giga bits per second
        /// </summary>
        GigaBitsPerSecond = 5
    }
}
