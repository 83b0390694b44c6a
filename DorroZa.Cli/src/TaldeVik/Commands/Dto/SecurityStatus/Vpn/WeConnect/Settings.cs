/*
 * WeConnect VPN settings hold only a local interface string.
 */
namespace DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Vpn.WeConnect
{
    public class Settings
    {
        public string LocalInterface { get; set; }
    }
}
