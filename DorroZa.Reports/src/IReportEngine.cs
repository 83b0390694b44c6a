/*
 * Contract for running a report: an engine executes with a string callback and a cancellation
 * token, and returns a result that holds the built document and can save it as PDF.
 */
using System.Threading;

namespace DorroZa.Reports
{
    public interface IReportEngine
    {
        IReportResult Execute(System.Action<string> callback, CancellationToken cancellationToken);
    }

    public interface IReportResult
    {
        void SavePdfTo(string path);

        DevExpress.XtraReports.UI.XtraReport Document { get; }
    }
    public class ReportGenerationException : System.Exception
    {
        public ReportGenerationException(string message) : base(message)
        {
        }

        public ReportGenerationException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
