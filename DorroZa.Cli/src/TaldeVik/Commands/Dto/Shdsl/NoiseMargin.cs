namespace DorroZa.Cli.TaldeVik.Commands.Dto.Shdsl
{
    /// <summary>
    /// Required SNR margin for the loop signal.
    /// </summary>
    public enum NoiseMargin
    {
        /// <summary>
        /// Reliable
        /// </summary>
        Reliable = 0,

        /// <summary>
        /// Normal
        /// </summary>
        Normal = 1,

        /// <summary>
        /// High Speed
        /// </summary>
        HighSpeed = 2
    }
}
