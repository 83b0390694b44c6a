/*
 * Describes one MAC filter entry and its owning list; AsText shows the wildcard followed by the
 * port name in parentheses, or "(All)" when Port is null.
 */
namespace DorroZa.Reports.Common.SecurityStatusReport.Dto.Aaa.MacFilter
{
    public class MacEntry
    {
        public List List { get; set; }
        public string MacWildcard { get; set; }
        public string Description { get; set; }

        public Port Port { get; set; }
        public string PortAsString
        {
            get { return Port?.Name.ToString() ?? "All"; }
        }

        public string AsText
        {
            get { return $"{MacWildcard} ({PortAsString})"; }
        }
    }
}
