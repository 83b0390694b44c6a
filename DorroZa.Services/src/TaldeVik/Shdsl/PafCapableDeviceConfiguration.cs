namespace DorroZa.Services.TaldeVik.Shdsl
{
    /// <summary>
    /// Device settings used when the device supports PAF; its type, not a flag, marks that
    /// capability.
    /// </summary>
    public class PafCapableDeviceConfiguration : DeviceConfiguration
    {
        /// <summary>
        /// Whether or not the device has PAF enabled.
        /// </summary>
        public bool Paf { get; set; }
    }
}
