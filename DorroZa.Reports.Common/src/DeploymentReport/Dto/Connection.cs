/*
 * Describes one link between devices as a source endpoint and a target endpoint.
 */
namespace DorroZa.Reports.Common.DeploymentReport.Dto
{
    public class Connection
    {
        public EndPoint Source { get; set; }

        public EndPoint Target { get; set; }
    }
}
