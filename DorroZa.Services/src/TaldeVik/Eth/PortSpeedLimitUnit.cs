using System;

namespace DorroZa.Services.TaldeVik.Eth
{
	/// <summary>
	/// Unit of a port speed limit; same members and values as the CLI DTO.
	/// </summary>
	public enum PortSpeedLimitUnit
	{
		FramesPerSecond = 0,
		KiloFramesPerSecond = 1,
		MegaFramesPerSecond = 2,
		KiloBitsPerSecond = 3,
		MegaBitsPerSecond = 4,
		GigaBitsPerSecond = 5
	}

	/// <summary>
	/// Packets an ingress limiter applies to; All (no flag) means every packet. Same members and
	/// values as the CLI DTO.
	/// </summary>
	[Flags]
	public enum IngressPacketMatch
	{
		All = 0,
		Broadcast = 1,
		Multicast = 1 << 1,
		UnknownUnicast = 1 << 2
	}
}
