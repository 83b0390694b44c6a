/*
 * Describes 802.1X port access as RADIUS settings plus per-VLAN settings that say whether 802.1X
 * is on and which ports are excluded from it.
 */
using System.Collections.Generic;
using DorroZa.Cli.TaldeVik.Commands.Dto.RemoteAuthServer;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands.Dto.PortAccess8021x
{
    using Configuration = DorroZa.Cli.TaldeVik.Commands.Dto.RemoteAuthServer.Configuration;
    /// <summary>
    /// This Port, not Dto.Port, is the one VlanSettings uses, because the type in the nearer
    /// namespace wins name lookup.
    /// </summary>
    public class Port
    {
        public SingleTaldeVikPortName PortName { get; set; }

        public bool IsAvailable { get; set; }

        public bool IsExcluded { get; set; }
    }

    public class Settings
    {
        public Configuration RadiusSettings { get; set; }
        public IDictionary<uint, VlanSettings> VlanSettings { get; set; }
    }

    public class VlanSettings
    {
        public bool Is8021xEnabled { get; set; }

        public IList<Port> ExclusionPorts { get; set; }
    }
}
