using System.Threading;

namespace DorroZa.Services.TaldeVik.Sys
{
	/// <summary>
	/// Reads basic system information of a device.
	/// </summary>
	public interface ISysService
	{
		SystemInfo GetSystemInfo(IDeviceReference deviceReference, CancellationToken cancellationToken);
	}
}
