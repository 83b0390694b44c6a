/*
 * Defines the deployment report by passing its name, the Engine type and false to ReportBase.
 */
using System.Drawing.Printing;

namespace DorroZa.Reports.Common.DeploymentReport
{
    public class Report : ReportBase
    {
        public Report()
            : base("Deployment", typeof(Engine), false)
        {
        }
    }
}
