/*
 * Holds a device's SNMP settings: up to three trap host addresses, which are null by default, and
 * the read-only, read-write and trap community strings.
 */
using System.Net;

namespace DorroZa.Simulator.Models
{
    public class Snmp
    {
            public IPAddress TrapHost1 { get; set; }
            public IPAddress TrapHost2 { get; set; }
            public IPAddress TrapHost3 { get; set; }
            public string ReadOnlyCommunity { get; set; } = "public";
            public string ReadWriteCommunity { get; set; } = "";
            public string TrapCommunity { get; set; } = "trap";
    }
}
