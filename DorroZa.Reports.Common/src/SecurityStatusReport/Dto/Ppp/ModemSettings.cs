using System.Text;

namespace DorroZa.Reports.Common.SecurityStatusReport.Dto.Ppp
{
    public class ModemSettings
    {
        private string m_initString;
        private string m_dialString;

        public int Id { get; set; }
        public bool IsEnabled { get; set; }
        public string IsEnabledAsString
        {
            get { return IsEnabled ? "Yes" : "No"; }
        }

        public string SerialPort { get; set; }
        public DialMode DialMode { get; set; }
        public string DialModeAsString
        {
            get
            {
                // NullModem means neither dial direction, which the report labels as a null modem.
                if (DialMode == DialMode.NullModem)
                {
                    return "<null modem>";
                }

                // Builds the direction text from the flags: In alone gives "in", Out alone gives
                // "out", and both give "in/out"; a value with neither flag that is not NullModem
                // yields an empty string.
                var sb = new StringBuilder();
                if (DialMode.HasFlag(DialMode.In))
                {
                    sb.Append("in");
                }
                if (DialMode.HasFlag(DialMode.Out))
                {
                    // The slash is written only when "in" came first, so Out alone has no leading
                    // separator.
                    if (sb.Length > 0) sb.Append("/");
                    sb.Append("out");
                }
                return sb.ToString();
            }
        }
        public string InitString
        {
            // Only null becomes "<not set>"; an empty string is returned as it is, and the same
            // holds for DialString.
            get { return m_initString ?? "<not set>";}
            set { m_initString = value; }
        }
        public string DialString
        {
            get { return m_dialString ?? "<not set>"; }
            set { m_dialString = value; }
        }

        public PppLinkSettings PppLinkSettings { get; set; }
    }

    public class PppLinkSettings
    {
        public string Username { get; set; }
        public bool UsesDefaultPassword { get; set; }
        public string AaaMethod { get; set; }

        public AuthProtocol AuthProtocol { get; set; }
        public string AuthProtocolAsString
        {
            get
            {
                // Auto is matched by equality before any flag test, so it is shown on its own.
                if (AuthProtocol == AuthProtocol.Auto)
                {
                    return "Auto";
                }

                // Names are appended in a fixed order with ", " between them, whatever order the
                // flags were combined in; for example, Pap combined with MsChapv2 gives "PAP,
                // MS-CHAPv2".
                var sb = new StringBuilder();
                if (AuthProtocol.HasFlag(AuthProtocol.Chap))
                {
                    sb.Append("CHAP");
                }
                if (AuthProtocol.HasFlag(AuthProtocol.Pap))
                {
                    if (sb.Length > 0) sb.Append(", ");
                    sb.Append("PAP");
                }
                if (AuthProtocol.HasFlag(AuthProtocol.MsChap))
                {
                    if (sb.Length > 0) sb.Append(", ");
                    sb.Append("MS-CHAP");
                }
                if (AuthProtocol.HasFlag(AuthProtocol.MsChapv2))
                {
                    if (sb.Length > 0) sb.Append(", ");
                    sb.Append("MS-CHAPv2");
                }
                return sb.ToString();
            }
        }

        public Crypto Crypto { get; set; }
        public string CryptoAsString
        {
            get
            {
                switch (Crypto)
                {
                    case Crypto.Mppe40: return "MPPE-40";
                    case Crypto.Mppe128: return "MPPE-128";
                }
                // Any value other than the two MPPE members, including values not named in the
                // enum, falls through to "None".
                return "None";
            }
        }

        public string DialOnDemand { get; set; }

        public bool MruNegotiation { get; set; }
        public string MruNegotiationAsString
        {
            get { return MruNegotiation ? "Yes" : "No"; }
        }

        public bool ProxyArp { get; set; }
        public string ProxyArpAsString
        {
            get
            {
                return ProxyArp ? "Yes" : "No"; 
            }
        }

        public System.Net.IPAddress LocalAddress { get; set; }
        public string LocalAddressAsString
        {
            get
            {
                return LocalAddress?.ToString() ?? "<none>";
            }
        }

        public DorroZa.Common.IPAddressRange RemoteAddressRange { get; set; }
        public string RemoteAddressRangeAsString
        {
            get
            {
                if (RemoteAddressRange != null)
                {
                    // A range holding one address is shown as that address alone; any other length
                    // shows both ends joined by " - ".
                    if (RemoteAddressRange.Length == 1)
                    {
                        return RemoteAddressRange.Start.ToString();
                    }
                    return $"{RemoteAddressRange.Start} - {RemoteAddressRange.End}";
                }
                return "<none>";
            }
        }

        public System.Net.IPAddress[] DnsServers { get; set; }
        public string DnsServersAsString
        {
            get
            {
                // Null and empty arrays both read as disabled; otherwise the addresses are joined
                // with ", ".
                if (DnsServers == null || DnsServers.Length == 0)
                {
                    return "<disabled>";
                }
                return string.Join(", ", 
                    System.Linq.Enumerable.Select(DnsServers, d => d.ToString()));
            }
        }
    }
}
