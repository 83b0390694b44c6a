/*
 * Holds the devices and the connections between them that make up a deployment report's main
 * content.
 */
using System.Collections.Generic;

namespace DorroZa.Reports.Common.DeploymentReport.Dto
{
    public class Body
    {
        public IList<Device> Devices { get; set; } = new List<Device>();

        public IList<Connection> Connections { get; set; } = new List<Connection>();
    }
}
