/*
 * Wraps the finished report data in a report document bound through an object data source and
 * builds the document at once. Null data throws ArgumentNullException.
 */
using System;
using DevExpress.DataAccess.ObjectBinding;
using DorroZa.Reports.Common.DeploymentReport.Dto;
using DorroZa.Reports.Common.DeploymentReport.Dx;

namespace DorroZa.Reports.Common.DeploymentReport
{
  public class Result : ResultBase
  {
    public Result(Dto.Report reportData)
    {
      if (reportData == null)
        throw new ArgumentNullException("reportData");
      base.Document = new ReportDocument()
      {
        DataSource = new ObjectDataSource()
        {
          DataSource = reportData
        }
      };
      base.Document.CreateDocument();
    }
  }
}
