/*
 * SNMP settings split by protocol version: v2 community strings with any number of trap hosts, and
 * v3 users, each with an access mode, auth and crypto type strings and an OID tree.
 */
using System.Net;

namespace DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Snmp
{
    public class Settings
    {
        public V2Settings V2 { get; set; }
        public V3Settings V3 { get; set; }
    }

    public class User
    {
        public bool IsReadOnly { get; set; }
        public string Username { get; set; }
        public string AuthType { get; set; }
        public string CryptoType { get; set; }
        public string OidTree { get; set; }
    }

    public class V2Settings
    {
        public string ReadCommunity { get; set; }
        public string WriteCommunity { get; set; }
        public string TrapCommunity { get; set; }
        public IPAddress[] TrapHostAddresses { get; set; }
    }

    public class V3Settings
    {
        public User[] Users { get; set; }
    }
}
