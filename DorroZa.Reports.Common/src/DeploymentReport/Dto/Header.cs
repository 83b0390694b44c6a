/*
 * Holds the project name and the time the report was generated.
 */
using System;

namespace DorroZa.Reports.Common.DeploymentReport.Dto
{
    public class Header
    {
        public string ProjectName { get; set; }

        public DateTime Generated { get; set; }
    }
}
