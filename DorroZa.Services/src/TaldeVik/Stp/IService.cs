namespace DorroZa.Services.TaldeVik.Stp
{
    /// <summary>
    /// Reads the RSTP status of a device and writes its configuration.
    /// </summary>
    public interface IService
    {
        void SetConfiguration(IDeviceReference deviceReference, Configuration configuration);
        Status GetStatus(IDeviceReference deviceReference);
    }
}
