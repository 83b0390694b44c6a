/*
 * Data holder pairing a CPU speed limit with a CPU limit mode.
 */
namespace DorroZa.Services.TaldeVik.CPU
{
	public class Configuration
	{
		public CpuSpeedLimit CpuSpeedLimit { get; set; }

		public CpuLimitMode CpuLimitMode { get; set; }
	}
}
