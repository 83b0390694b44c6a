/*
 * Identifies a device by chassis ID, hostname and location, without the rest of its details.
 */
namespace DorroZa.Reports.Common.DeploymentReport.Dto
{
    public class DeviceReference
    {
        public string ChassisId { get; set; }

        public string Hostname { get; set; }

        public string Location { get; set; }
    }
}
