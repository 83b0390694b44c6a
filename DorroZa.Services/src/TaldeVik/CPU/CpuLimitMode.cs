namespace DorroZa.Services.TaldeVik.CPU
{
	/// <summary>
	/// How the CPU rate is limited; the names match the CLI DTO, which CpuLimitService maps by name.
	/// </summary>
	public enum CpuLimitMode
	{
		Auto,
		Manual,
		Disabled
	}

	/// <summary>
	/// Unit of the CPU speed limit; the names match the CLI DTO.
	/// </summary>
	public enum CpuSpeedLimitUnit
	{
		FramesPerSecond,
		KiloFramesPerSecond,
		KiloBitsPerSecond,
		MegaBitsPerSecond
	}
}
