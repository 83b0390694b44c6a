using System;

namespace DorroZa.Common
{
	/// <summary>
	/// Detects the running Windows version.
	/// </summary>
	public interface IRuntimeEnvironment
	{
		OperatingSystem OperatingSystem { get; }
		/// <summary>
		/// The argument is a flag mask; returns true if the current OS is any of the set bits.
		/// </summary>
		bool OperatingSystemIsOneOf(OperatingSystem operatingSystems);
		bool IsSameOrLater(OperatingSystem operatingSystems);
	}

	/// <summary>
	/// One bit per OS, so sets can be combined and tested with bitwise operations.
	/// </summary>
	[Flags]
	public enum OperatingSystem : uint
	{
		WinXP     = 1U<<0,  // win xp
		Win2003x86 = 1U<<1,  // win2003 32bit
		Win2003x64 = 1U<<2,  // win2003 64bit
		WinVistaX86 = 1U << 3,	// win vista 32bit
		WinVistaX64 = 1U << 4,	// win vista 64bit
		Win2008x86    = 1U<<5,  // win2008 32bit
		Win2008x64    = 1U<<6,  // win2008 64bit
		Win7x86       = 1U<<7,  // win7 32bit
		Win7x64       = 1U<<8,  // win7 64bit
		Win2008R2x64  = 1U<<9,  // win server 2008 r2 64bit
		Win8x86       = 1U<<10, // win8 32bit
		Win8x64       = 1U<<11, // win8 64bit
		Win2012x64    = 1U<<12, // win2012 64bit
		Win81x86      = 1U<<13, // win8.1 32bit
		Win81x64      = 1U<<14, // win8.1 64bit
		/// <summary>
		/// Bit 15 is skipped, so values are not contiguous.
		/// </summary>
		Win2012R2x64  = 1U<<16, // win2012 r2 64bit
		Win10x86      = 1U<<17, // win10 32bit
		Win10x64      = 1U<<18, // win10 64bit
		WinServer10x64 = 1U << 19, // win server 10 64bit

		/// <summary>
		/// Equal to WinServer10x64 plus one and not a single bit, so it must never be treated as a
		/// real OS flag.
		/// </summary>
		_Sentinel = (1U<<19) + 1, // A value that does not represent an OS
		/// <summary>
		/// Sets bits 0 through 19, covering every defined OS, including the unused bit 15.
		/// </summary>
		All = (1U<<20) - 1,

		/// <summary>
		/// The Level values group the desktop and server editions of one Windows generation.
		/// </summary>
		WinXPLevel   = WinXP|Win2003x86|Win2003x64,
		WinVistaLevel	= WinVistaX86 | WinVistaX64 | Win2008x86 | Win2008x64,
		Win7Level    = Win7x86|Win7x64|Win2008R2x64,
		Win8Level    = Win8x86|Win8x64|Win2012x64,
		Win81Level   = Win81x86|Win81x64|Win2012R2x64,
		Win10Level   = Win10x86|Win10x64|WinServer10x64,

		/// <summary>
		/// Zero means no bit is set, so a mask test against Unknown always fails.
		/// </summary>
		Unknown = 0,
	}
}
