/*
 * Describes one GRE tunnel instance for the security status report. Each AsString property turns
 * an unset value into display text: null addresses into an empty string, a null FixedTtl into
 * "<inherit>", and a null OutboundInterface into "<default gateway>".
 */
using System.Net;

namespace DorroZa.Reports.Common.SecurityStatusReport.Dto.Vpn.Gre
{
    public class Settings
    {
        public int InstanceId { get; set; }

        public bool IsEnabled { get; set; }
        public string IsEnabledAsString
        {
            get { return IsEnabled ? "Yes" : "No"; }
        }

        public IPAddress LocalAddress { get; set; }
        public string LocalAddressAsString
        {
            get { return LocalAddress?.ToString() ?? ""; }
        }

        public IPAddress RemoteAddress { get; set; }
        public string RemoteAddressAsString
        {
            get { return RemoteAddress?.ToString() ?? ""; }
        }

        public int? FixedTtl { get; set; }
        public string FixedTtlAsString
        {
            // A set TTL is printed as its number, for example 64 gives "64".
            get { return FixedTtl?.ToString() ?? "<inherit>"; }
        }

        public string OutboundInterface { get; set; }
        public string OutboundInterfaceAsString
        {
            get { return OutboundInterface ?? "<default gateway>"; }
        }
    }
}
