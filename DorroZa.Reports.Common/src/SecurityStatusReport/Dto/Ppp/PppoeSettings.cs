/*
 * Describes one PPPoE entry for the security status report: its interface, its enabled and server
 * flags as Yes or No, its service name, and the PppLinkSettings of its link.
 */
namespace DorroZa.Reports.Common.SecurityStatusReport.Dto.Ppp
{
    public class PppoeSettings
    {
        public int Id { get; set; }
        public string Interface { get; set; }

        public bool IsEnabled { get; set; }
        public string IsEnabledAsString
        {
            get { return IsEnabled ? "Yes" : "No"; }
        }

        public bool IsServer { get; set; }
        public string IsServerAsString
        {
            get { return IsServer ? "Yes" : "No"; }
        }

        public string ServiceName { get; set; }

        public PppLinkSettings PppLinkSettings { get; set; }
    }
}
