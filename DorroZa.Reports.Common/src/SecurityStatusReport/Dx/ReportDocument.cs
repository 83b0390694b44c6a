using DevExpress.XtraReports.UI;

namespace DorroZa.Reports.Common.SecurityStatusReport.Dx
{
    /// <summary>
    /// Layout of the security status report; it lays out the Dto.Report bound as its data source.
    /// </summary>
    public class ReportDocument : XtraReport
    {
    }
}
