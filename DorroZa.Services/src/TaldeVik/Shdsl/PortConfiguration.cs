namespace DorroZa.Services.TaldeVik.Shdsl
{
    /// <summary>
    /// Base type to represent the fields that apply to both CPEs and COs.
    /// </summary>
    public abstract class PortConfiguration
    {
        /// <summary>
        /// The GHS PSD threshold to use for the port.
        /// </summary>
        public GhsThreshold GhsThreshold { get; set; }

        /// <summary>
        /// Whether or not EMF is used on the port.
        /// </summary>
        public bool Emf { get; set; }

        /// <summary>
        /// Whether or not low jitter is used on the port.
        /// </summary>
        public bool LowJitter { get; set; }

        /// <summary>
        /// Whether or not the port is enabled.
        /// </summary>
        public bool IsEnabled { get; set; }
    }
}
