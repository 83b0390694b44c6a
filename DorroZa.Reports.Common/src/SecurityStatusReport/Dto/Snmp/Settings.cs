/*
 * Holds SNMP configuration for the security status report: v2 community settings with trap hosts,
 * and v3 user lists. Each section's Has… property is false for a null or an empty array.
 */
using System.Linq;
using System.Net;

namespace DorroZa.Reports.Common.SecurityStatusReport.Dto.Snmp
{
    public class Settings
    {
        public bool HasV2Settings
        {
            get { return V2?.Length > 0; }
        }

        public bool HasV3Settings
        {
            get { return V3?.Length > 0; }
        }

        public V2Settings[] V2 { get; set; }
        public V3Settings[] V3 { get; set; }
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
        public string TrapHostAddressesAsString
        {
            get
            {
                if (TrapHostAddresses.Length != 0)
                {
                    return string.Join(", ", 
                        TrapHostAddresses.Select(a => a.ToString()));
                }

                return "<none>";
            }
        }
    }

    public class V3Settings
    {
        public bool HasUsers
        {
            // True when at least one v3 user is configured.
            get { return Users.Length != 0; }
        }
        public User[] Users { get; set; }
    }
}
