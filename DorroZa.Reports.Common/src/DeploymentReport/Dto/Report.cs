/*
 * Gathers header, body, footer and topology picture into one deployment report.
 */
using System.Linq;

namespace DorroZa.Reports.Common.DeploymentReport.Dto
{
    public class Report
    {
        public Header Header { get; set; } = new Header();
        public Footer Footer { get; set; } = new Footer();
        public Body Body { get; set; } = new Body();
        public System.Drawing.Image TopologyImage { get; set; }

        /// <summary>
        /// True if any device has non-empty error text; false when there are no devices.
        /// </summary>
        public bool ErrorsDuringReportGeneration => Body.Devices.Any(d => !string.IsNullOrEmpty(d.ErrorsDuringReportGeneration));

    }
}
