/*
 * Base implementations shared by reports and results: a report keeps its name, engine type and
 * experimental flag, fixed at construction, and a result exports its Document to a PDF file.
 */
using System;

namespace DorroZa.Reports
{
    public abstract class ReportBase : IReport
    {
        protected ReportBase(string name, Type reportEngineClass, bool experimental)
        {
            // A null name or engine type throws before any property is assigned.
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            if (reportEngineClass == null)
                throw new ArgumentNullException(nameof(reportEngineClass));
            this.Name = name;
            this.ReportEngineClass = reportEngineClass;
            this.Experimental = experimental;
        }

        #region Implementation of IReport

        public string Name { get; }
        public Type ReportEngineClass { get; }
        public bool Experimental { get; }

        #endregion
    }

    public class ResultBase : IReportResult
    {
        public void SavePdfTo(string path)
        {
            this.Document.ExportToPdf(path);
        }

        #region Implementation of IReportResult

        /// <summary>
        /// Only subclasses assign the document that SavePdfTo exports.
        /// </summary>
        public DevExpress.XtraReports.UI.XtraReport Document { get; protected set; }

        #endregion
    }
}
