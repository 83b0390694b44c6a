/*
 * Names one end of a connection: a device plus a port on it.
 */
namespace DorroZa.Reports.Common.DeploymentReport.Dto
{
    public class EndPoint
    {
        public DeviceReference Device { get; set; }

        public string Port { get; set; }
    }
}
