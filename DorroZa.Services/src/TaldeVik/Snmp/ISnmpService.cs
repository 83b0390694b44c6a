namespace DorroZa.Services.TaldeVik.Snmp
{
    /// <summary>
    /// Reads and writes the SNMP agent settings of a device.
    /// </summary>
    public interface ISnmpService
    {
        void SetConfiguration(IDeviceReference deviceReference, Configuration configuration);
        Configuration GetConfiguration(IDeviceReference deviceReference);
    }
}
