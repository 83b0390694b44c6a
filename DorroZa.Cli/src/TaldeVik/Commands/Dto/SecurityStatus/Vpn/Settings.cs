/*
 * Collects all VPNs of a device: arrays of IPsec, SSL and GRE instances plus a single WeConnect
 * setting.
 */
namespace DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Vpn
{
    public class Settings
    {
        public IpSec.Settings[] IpSecVpns { get; set; }
        public Ssl.Settings[] SslVpns { get; set; }
        public Gre.Settings[] GreVpns { get; set; }
        public WeConnect.Settings WeConnectVpn { get; set; }
    }
}
