using System.Net;
using DorroZa.Common;

namespace DorroZa.Reports.Common.SecurityStatusReport.Dto.Vpn.Ssl
{
    /// <summary>
    /// Server side of an SSL VPN: the client address pool, pushed networks and fixed bindings.
    /// </summary>
    public class ServerNetworkSettings
    {
        public bool ClientToClient { get; set; }
        public int? MaxClientLimit { get; set; }
        public CommonNameBinding[] CommonNameBindings { get; set; }
        public Pool Pool { get; set; }
        public CidrAddress[] PushedNetworks { get; set; }
    }

    public class ClientNetworkSettings
    {
        public bool Pull { get; set; }
        public string RemotePeer { get; set; }
    }

    public class ServerSecuritySettings
    {
        public string ClientAaa { get; set; }
    }

    public class ClientSecuritySettings
    {
        public string Username { get; set; }
    }

    /// <summary>
    /// A client, by certificate common name, bound to a fixed address.
    /// </summary>
    public class CommonNameBinding
    {
        public string Name { get; set; }
        public CidrAddress Address { get; set; }
    }

    public class Pool
    {
        public IPAddress Start { get; set; }
        public IPAddress End { get; set; }
        public IPAddress Netmask { get; set; }
    }
}
