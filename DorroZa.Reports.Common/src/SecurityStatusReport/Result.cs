/*
 * Binds the given report data to a new ReportDocument through an ObjectDataSource and builds its
 * pages right away.
 */
using System;
using DevExpress.DataAccess.ObjectBinding;
using DevExpress.XtraReports.UI;
using DorroZa.Reports.Common.SecurityStatusReport.Dx;
using DorroZa.Reports.Common.SecurityStatusReport.Dto;

namespace DorroZa.Reports.Common.SecurityStatusReport
{
    public class Result : ResultBase
    {
        public Result(Dto.Report reportData)
        {
            if (reportData == null)
            {
                throw new ArgumentNullException("reportData");
            }
            Document = new ReportDocument { DataSource = new ObjectDataSource { DataSource = reportData } };
            // This must follow the DataSource assignment so that pages are generated from the
            // bound report data.
            Document.CreateDocument();
        }
    }
}
