namespace DorroZa.Services.TaldeVik.Shdsl
{
    /// <summary>
    /// Reads the SHDSL configuration and status of a device and writes its configuration.
    /// </summary>
    public interface IService
    {
        void SetConfiguration(IDeviceReference deviceReference, DeviceConfiguration deviceConfiguration);
        Status GetConfiguration(IDeviceReference deviceReference);
    }
}
