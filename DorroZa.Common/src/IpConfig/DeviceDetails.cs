/*
 * Immutable holder for a device's gateway address, hostname and location, set once in the
 * constructor and rendered as one readable line by ToString.
 */
using System.Net;

namespace DorroZa.Common.IpConfig
{
    public class DeviceDetails
    {
        public DeviceDetails(IPAddress gatewayIpAddress, string hostname, string location)
        {
            GatewayIpAddress = gatewayIpAddress;
            Hostname = hostname;
            Location = location;
        }

        public IPAddress GatewayIpAddress { get; }
        public string Hostname { get; }
        public string Location { get; }

        /// <summary>
        /// No argument is checked, so a null field simply prints as empty text in the interpolated
        /// string.
        /// </summary>
        public override string ToString()
        {
            return $"Hostname: {Hostname}, Location: {Location}, Gateway: {GatewayIpAddress}";
        }
    }
}
