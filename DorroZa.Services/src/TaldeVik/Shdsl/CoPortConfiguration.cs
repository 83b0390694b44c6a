namespace DorroZa.Services.TaldeVik.Shdsl
{
    /// <summary>
    /// Port settings for the CO side, the only side that carries link rate and noise margin.
    /// </summary>
    public class CoPortConfiguration : PortConfiguration
    {
        /// <summary>
        /// The link rate to use for the port.
        /// </summary>
        public LinkRate LinkRate { get; set; }

        /// <summary>
        /// The noise margin to maintain for the port.
        /// </summary>
        public NoiseMargin NoiseMargin { get; set; }
    }
}
