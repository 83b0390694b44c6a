namespace DorroZa.Services.TaldeVik.CPU
{
	/// <summary>
	/// Reads and writes the CPU rate limit of a device.
	/// </summary>
	public interface ICpuLimitService
	{
		void SetConfiguration(IDeviceReference deviceReference, Configuration configuration);
		Configuration GetConfiguration(IDeviceReference deviceReference);
	}
}
