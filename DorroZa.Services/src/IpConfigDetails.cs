/*
 * Carries a device's location, hostname and default gateway as plain settable properties with no
 * logic.
 */
using System.Net;
using DorroZa.Common;

namespace DorroZa.Services
{
    public class IpConfigDetails
    {
        public string Location { get; set; }
        public string Hostname { get; set; }
        public IPAddress DefaultGateway { get; set; }
    }
}
