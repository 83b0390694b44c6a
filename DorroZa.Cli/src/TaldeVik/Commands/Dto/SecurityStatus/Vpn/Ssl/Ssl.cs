/*
 * SSL VPN instance settings. One Settings type covers both roles: it has an IsClient flag
 * alongside separate server and client network and security sub-records. Server network settings
 * carry an address pool, pushed networks and common-name bindings, while client settings carry a
 * remote peer. Local, CA and TLS auth certificates reuse SecurityStatus.Certificate.
 */
using System;
using System.Net;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Vpn.Ssl
{
    public class ClientNetworkSettings
    {
        public string RemotePeer { get; set; }
        public bool Pull { get; set; }
    }

    public class ClientSecuritySettings
    {
        public string Username { get; set; }
    }

    public class CommonNameBinding
    {
        public string Name { get; set; }
        public CidrAddress Address { get; set; }
    }

    public class Pool
    {
        public IPAddress Start { get; set; }
        public IPAddress End { get; set; }
        /// <summary>
        /// The pool is given as start, end and netmask addresses; nothing here checks that Start
        /// comes before End.
        /// </summary>
        public IPAddress Netmask { get; set; }
    }

    public class ServerNetworkSettings
    {
        public Pool Pool { get; set; }
        public CidrAddress[] PushedNetworks { get; set; }
        public bool ClientToClient { get; set; }
        /// <summary>
        /// Nullable, so "no limit" can be told apart from a limit of 0.
        /// </summary>
        public int? MaxClientLimit { get; set; }
        public CommonNameBinding[] CommonNameBindings { get; set; }
    }

    public class ServerSecuritySettings
    {
        public string ClientAaa { get; set; }
    }

    public class Settings
    {
        public Int32 Id { get; set; }
        public bool IsEnabled { get; set; }
        public string Description { get; set; }
        public bool IsClient { get; set; }
        public string Type { get; set; }
        public string Protocol { get; set; }
        /// <summary>
        /// Here Port is an Int32 number, not a Port type.
        /// </summary>
        public Int32 Port { get; set; }
        public string OutboundInterface { get; set; }
        public Int32 KeepAliveInterval { get; set; }
        public Int32 KeepAliveRestart { get; set; }
        public string Compression { get; set; }
        public Int32 RenegotiationTime { get; set; }
        public ServerNetworkSettings ServerNetworkSettings { get; set; }
        public ClientNetworkSettings ClientNetworkSettings { get; set; }
        public ClientSecuritySettings ClientSecuritySettings { get; set; }
        public ServerSecuritySettings ServerSecuritySettings { get; set; }
        public bool DuplicateCommonName { get; set; }
        public string Crypto { get; set; }
        public string HashMethod { get; set; }
        public Certificate LocalCertificate { get; set; }
        public Certificate CaCertificate { get; set; }
        public TlsAuthKey TlsAuthKey { get; set; }
    }

    /// <summary>
    /// Inherits Label, Subject and the validity dates from Certificate and adds only the key
    /// direction string.
    /// </summary>
    public class TlsAuthKey : Certificate
    {
        public string KeyDirection { get; set; }
    }
}
