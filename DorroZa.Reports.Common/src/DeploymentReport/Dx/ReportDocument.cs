using DevExpress.XtraReports.UI;

namespace DorroZa.Reports.Common.DeploymentReport.Dx
{
    /// <summary>
    /// Layout of the deployment report; it lays out the Dto.Report bound as its data source.
    /// </summary>
    public class ReportDocument : XtraReport
    {
    }
}
