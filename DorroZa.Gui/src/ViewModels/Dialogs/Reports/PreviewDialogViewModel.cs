/*
 * Exposes a generated report's document to a report viewer, builds the window title from the
 * report's name, and forwards the view's loaded notification to any subscribers.
 */
using System;
using DorroZa.Reports;

namespace DorroZa.Gui.ViewModels.Dialogs.Reports
{
    public class PreviewDialogViewModel : DialogViewModelBase, IPreviewDialogViewModel
    {
        public PreviewDialogViewModel(IReport report, IReportResult reportResult)
        {
            if (report == null) throw new ArgumentNullException("report");
            if (reportResult == null) throw new ArgumentNullException("reportResult");

            // Only the document is kept from the result; the report object itself is kept for
            // Title.
            ReportDocumentSource = reportResult.Document;
            m_report = report;
        }

        public DevExpress.XtraReports.IReport ReportDocumentSource { get; }

        public void DialogWasLoaded()
        {
            // The null-conditional call makes this a no-op when nobody has subscribed.
            DialogLoaded?.Invoke();
        }

        public event Action DialogLoaded;

        public string Title
        {
            // Built on every read from the report's current Name, so nothing caches it.
            get { return string.Format("Report: {0}", m_report.Name); }
        }

        private readonly IReport m_report;
    }

    public class PreviewDialogViewModelFactory : IPreviewDialogViewModelFactory
    {
        public IPreviewDialogViewModel Create(IReport report, IReportResult reportResult)
        {
            return new PreviewDialogViewModel(report, reportResult);
        }
    }
}
