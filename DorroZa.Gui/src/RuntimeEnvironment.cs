using System;
using Microsoft.Win32;
using DorroZa.Common;
using OperatingSystem = DorroZa.Common.OperatingSystem;

namespace DorroZa.Gui
{
    /// <summary>
    /// Tells which Windows version runs the program, read once at construction from the OS version,
    /// the word size and whether the installation is a server edition. Other platforms give Unknown.
    /// </summary>
    public class RuntimeEnvironment : IRuntimeEnvironment
    {
        public RuntimeEnvironment()
        {
            OperatingSystem = Detect(Environment.OSVersion, Environment.Is64BitOperatingSystem, IsServer());
        }

        public OperatingSystem OperatingSystem { get; }

        public bool OperatingSystemIsOneOf(OperatingSystem operatingSystems)
        {
            return (OperatingSystem & operatingSystems) != 0;
        }

        /// <summary>
        /// The flags run from the oldest version in the lowest bit to the newest, so the current
        /// version is the same or later when its bit is not below the lowest bit given.
        /// </summary>
        public bool IsSameOrLater(OperatingSystem operatingSystems)
        {
            uint mask = (uint)operatingSystems;
            if (OperatingSystem == OperatingSystem.Unknown || mask == 0)
                return false;
            uint lowest = mask & (~mask + 1);
            return (uint)OperatingSystem >= lowest;
        }

        private static OperatingSystem Detect(System.OperatingSystem os, bool is64Bit, bool isServer)
        {
            if (os.Platform != PlatformID.Win32NT)
                return OperatingSystem.Unknown;

            var version = os.Version;
            switch (version.Major * 10 + version.Minor)
            {
                case 51:
                    return OperatingSystem.WinXP;
                case 52:
                    return is64Bit ? OperatingSystem.Win2003x64 : OperatingSystem.Win2003x86;
                case 60:
                    if (isServer) return is64Bit ? OperatingSystem.Win2008x64 : OperatingSystem.Win2008x86;
                    return is64Bit ? OperatingSystem.WinVistaX64 : OperatingSystem.WinVistaX86;
                case 61:
                    if (isServer) return OperatingSystem.Win2008R2x64;
                    return is64Bit ? OperatingSystem.Win7x64 : OperatingSystem.Win7x86;
                case 62:
                    if (isServer) return OperatingSystem.Win2012x64;
                    return is64Bit ? OperatingSystem.Win8x64 : OperatingSystem.Win8x86;
                case 63:
                    if (isServer) return OperatingSystem.Win2012R2x64;
                    return is64Bit ? OperatingSystem.Win81x64 : OperatingSystem.Win81x86;
                case 100:
                    if (isServer) return OperatingSystem.WinServer10x64;
                    return is64Bit ? OperatingSystem.Win10x64 : OperatingSystem.Win10x86;
                default:
                    return OperatingSystem.Unknown;
            }
        }

        private static bool IsServer()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return false;
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                    return (key?.GetValue("InstallationType") as string ?? "").StartsWith("Server", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
