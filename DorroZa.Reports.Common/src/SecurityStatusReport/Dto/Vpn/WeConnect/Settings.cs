/*
 * Report data for one WeConnect VPN, holding only its local interface.
 */
namespace DorroZa.Reports.Common.SecurityStatusReport.Dto.Vpn.WeConnect
{
    public class Settings
    {
        public string LocalInterface { get; set; }
    }
}
