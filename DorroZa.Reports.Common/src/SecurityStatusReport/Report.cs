/*
 * Passes ReportBase the Security Status title, the Engine type and a true flag.
 */
using DorroZa.Reports.Common.SecurityStatusReport.Dto;

namespace DorroZa.Reports.Common.SecurityStatusReport
{
    public class Report : ReportBase
    {
        public Report()
            : base(
                "Security Status", typeof(Engine), true)
        {
        }
    }
}
