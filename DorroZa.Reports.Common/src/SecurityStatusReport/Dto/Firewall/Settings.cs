/*
 * Carries firewall configuration as raw CLI output text for the security status report.
 */
namespace DorroZa.Reports.Common.SecurityStatusReport.Dto.Firewall
{
    public class Settings
    {
        public string CliOutput { get; set; }
    }
}
