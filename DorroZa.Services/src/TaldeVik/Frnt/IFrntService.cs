namespace DorroZa.Services.TaldeVik.Frnt
{
	/// <summary>
	/// Reads the FRNT ring and coupling status of a device, writes its configuration and saves it
	/// to the startup configuration.
	/// </summary>
	public interface IFrntService
	{
		void SetConfiguration(IDeviceReference deviceReference, Configuration configuration);
		void PersistConfiguration(IDeviceReference deviceReference);
		Status GetStatus(IDeviceReference deviceReference);
	}
}
