/*
 * PPP settings for modems and PPPoE. ModemSettings and PppoeSettings each embed one
 * PppLinkSettings, which holds the shared link-level options: credentials, AAA method,
 * authentication protocol, crypto, local and remote addressing, and DNS servers.
 */
using System.Net;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Ppp
{
    public class ModemSettings
    {
        public int Id { get; set; }

        public bool IsEnabled { get; set; }

        public string SerialPort { get; set; }

        public DialMode DialMode { get; set; }

        public string InitString { get; set; }

        public string DialString { get; set; }

        public PppLinkSettings PppLinkSettings { get; set; }
    }

    public class PppLinkSettings
    {
        public string Username { get; set; }

        /// <summary>
        /// Records only whether the default password is in use, not any password text.
        /// </summary>
        public bool UsesDefaultPassword { get; set; }

        public string AaaMethod { get; set; }

        public AuthProtocol AuthProtocol { get; set; }

        public Crypto Crypto { get; set; }

        public string DialOnDemand { get; set; }

        public bool MruNegotiation { get; set; }

        public bool ProxyArp { get; set; }

        public IPAddress LocalAddress { get; set; }

        public IPAddressRange RemoteAddressRange { get; set; }

        public IPAddress[] DnsServers { get; set; }
    }

    public class PppoeSettings
    {
        public int Id { get; set; }

        public string Interface { get; set; }

        public bool IsEnabled { get; set; }

        /// <summary>
        /// Selects the PPPoE role; both roles share the same PppLinkSettings shape.
        /// </summary>
        public bool IsServer { get; set; }

        public string ServiceName { get; set; }

        public PppLinkSettings PppLinkSettings { get; set; }
    }
}
