/*
 * Routing state of a device, bundled by Settings: unicast and multicast IP forwarding switches,
 * OSPF and RIP per-interface authentication, VRRP instances, and static and multicast routes.
 */
using System.Collections.Generic;
using System.Net;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Routing
{
    public class IpForwarding
    {
        public bool Unicast { get; set; }

        public bool Multicast { get; set; }
    }

    public class MulticastRoute
    {
        public IPAddress GroupAddress { get; set; }
        public IPAddress SourceAddress { get; set; }
        public string InboundInterface { get; set; }
        public string[] OutboundInterfaces { get; set; }
    }

    public class OspfSettings
    {
        /// <summary>
        /// RouterAuthentication resolves to the abstract Dto.RouterAuthentication, so values are
        /// its MD5, plain-text or no-authentication variants. Unlike Dto.OspfSettings, this type
        /// has no IsEnabled flag.
        /// </summary>
        public IDictionary<string, RouterAuthentication> AuthSettingsPerInterface { get; set; }
    }

    public class RipSettings
    {
        public IDictionary<string, RouterAuthentication> AuthSettingsPerInterface { get; set; }
    }

    public class Settings
    {
        public IpForwarding IpForwarding { get; set; }
        public OspfSettings Ospf { get; set; }
        public RipSettings Rip { get; set; }
        public VrrpSettings Vrrp { get; set; }
        public StaticRoute[] StaticRoutes { get; set; }
        public MulticastRoute[] MulticastRoutes { get; set; }
    }

    public class StaticRoute
    {
        /// <summary>
        /// The next hop can be given as a gateway address, an interface name or both; nothing here
        /// requires either one.
        /// </summary>
        public CidrAddress Destination { get; set; }
        public int Distance { get; set; }
        public IPAddress NextHopGateway { get; set; }
        public string NextHopInterface { get; set; }
    }

    public class VrrpInstance
    {
        public int VirtualRouterId { get; set; }
        public string Interface { get; set; }
        public IPAddress VirtualAddress { get; set; }
    }

    public class VrrpSettings
    {
        /// <summary>
        /// Keyed by int alongside VrrpInstance.VirtualRouterId; nothing here keeps the key and that
        /// field equal.
        /// </summary>
        public IDictionary<int, VrrpInstance> Instances { get; set; }
    }
}
