namespace DorroZa.Services.TaldeVik.Eth
{
	/// <summary>
	/// Reads the Ethernet port status and configuration of a device and writes the configuration.
	/// </summary>
	public interface IService
	{
		void SetConfiguration(IDeviceReference deviceReference, Configuration configuration);
		Status GetStatus(IDeviceReference deviceReference);
	}
}
