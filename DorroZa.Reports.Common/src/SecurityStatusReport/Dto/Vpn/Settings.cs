namespace DorroZa.Reports.Common.SecurityStatusReport.Dto.Vpn
{
    /// <summary>
    /// VPN tunnels of one device; WeConnect holds zero or one element.
    /// </summary>
    public class Settings
    {
        public Gre.Settings[] GreVpns { get; set; }
        public IpSec.Settings[] IpSecVpns { get; set; }
        public Ssl.Settings[] SslVpns { get; set; }
        public WeConnect.Settings[] WeConnectVpns { get; set; }
    }
}
