/*
 * Carries one device's identity, location, management settings, firmware, picture and VLANs for a
 * deployment report.
 */
using System.Collections.Generic;
using System.Drawing;

namespace DorroZa.Reports.Common.DeploymentReport.Dto
{
    public class Device
    {
        public string ChassisId { get; set; }

        public string SerialNumber { get; set; }

        public string Hostname { get; set; }

        public string Location { get; set; }

        public string Model { get; set; }

        public string Family { get; set; }

        public string SnmpReadCommunity { get; set; }

        public string TrapHostAddresses { get; set; }

        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Free text; any non-empty value makes Report.ErrorsDuringReportGeneration true.
        /// </summary>
        public string ErrorsDuringReportGeneration { get; set; }

        public System.Drawing.Image Image { get; set; }

        /// <summary>
        /// Starts as an empty list, so callers can add VLANs without a null check.
        /// </summary>
        public IList<Vlan> Vlans { get; set; } = new List<Vlan>();
    }
}
