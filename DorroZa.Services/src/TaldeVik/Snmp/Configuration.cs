/*
 * SNMP community strings and three trap host addresses, copied field for field to and from the CLI
 * DTO.
 */
using System.Net;

namespace DorroZa.Services.TaldeVik.Snmp
{
    public class Configuration
    {
        public string ReadOnlyCommunity { get; set; }
        public string ReadWriteCommunity { get; set; }
        public string TrapCommunity { get; set; }
        public IPAddress TrapHost1 { get; set; }
        public IPAddress TrapHost2 { get; set; }
        public IPAddress TrapHost3 { get; set; }
    }
}
