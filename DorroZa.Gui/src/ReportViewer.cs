/*
 * Shows a report to the user in two modal steps. RunAndShowModal starts the report on the reports
 * service, and the generation dialog receives its progress messages and holds the cancellation
 * source. The method blocks in that dialog until a continuation on the UI task scheduler records
 * the outcome and hides it. Failures are logged and shown in a message box, while a cancelled run
 * ends quietly. On success, an optional PDF copy is written to a temporary file and imported into
 * the open project's attachments before the preview dialog opens.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using log4net;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.Gui.ViewModels.Dialogs.Reports;
using DorroZa.Reports;
using IReportsService = DorroZa.ApplicationServices.Reports.IService;

namespace DorroZa.Gui
{
    /// <summary>
    /// Runs a report behind the generation dialog, which shows progress and can abort, then shows
    /// the result in the preview dialog. A copy can be kept as a PDF among the project
    /// attachments.
    /// </summary>
    public class ReportViewer : IReportViewer
    {
        private readonly IReportsService m_reportsService;
        private readonly IDialogService m_dialogService;
        private readonly IGenerationDialogViewModelFactory m_generationDialogViewModelFactory;
        private readonly IPreviewDialogViewModelFactory m_previewDialogViewModelFactory;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private readonly IProjectAttachments m_projectAttachments;
        private readonly IGlobalState m_globalState;
        private readonly ITempFileSystemService m_tempFileSystemService;
        private readonly ITimeProvider m_timeProvider;
        private readonly ILog m_log;

        public ReportViewer(IReportsService reportsService, IDialogService dialogService,
                            IGenerationDialogViewModelFactory generationDialogViewModelFactory,
                            IPreviewDialogViewModelFactory previewDialogViewModelFactory,
                            IUIThreadSynchronizer uiThreadSynchronizer, IProjectAttachments projectAttachments,
                            IGlobalState globalState, ITempFileSystemService tempFileSystemService,
                            ITimeProvider timeProvider, ILog log)
        {
            if (reportsService == null) throw new ArgumentNullException(nameof(reportsService));
            if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));
            if (generationDialogViewModelFactory == null) throw new ArgumentNullException(nameof(generationDialogViewModelFactory));
            if (previewDialogViewModelFactory == null) throw new ArgumentNullException(nameof(previewDialogViewModelFactory));
            if (uiThreadSynchronizer == null) throw new ArgumentNullException(nameof(uiThreadSynchronizer));
            if (projectAttachments == null) throw new ArgumentNullException(nameof(projectAttachments));
            if (globalState == null) throw new ArgumentNullException(nameof(globalState));
            if (tempFileSystemService == null) throw new ArgumentNullException(nameof(tempFileSystemService));
            if (timeProvider == null) throw new ArgumentNullException(nameof(timeProvider));
            if (log == null) throw new ArgumentNullException(nameof(log));

            m_reportsService = reportsService;
            m_dialogService = dialogService;
            m_generationDialogViewModelFactory = generationDialogViewModelFactory;
            m_previewDialogViewModelFactory = previewDialogViewModelFactory;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
            m_projectAttachments = projectAttachments;
            m_globalState = globalState;
            m_tempFileSystemService = tempFileSystemService;
            m_timeProvider = timeProvider;
            m_log = log;
        }

        /// <summary>
        /// Blocks in the generation dialog until the report is done; an aborted run shows nothing
        /// more, a failed one shows its error.
        /// </summary>
        public void RunAndShowModal(IReport report, bool saveCopyToProjectAttachments)
        {
            if (report == null) throw new ArgumentNullException(nameof(report));

            IReportResult result = null;
            Exception error = null;
            // The source is handed to the generation dialog so that it can cancel the run; it is
            // disposed only after ShowModal has returned.
            using (var cancellationTokenSource = new CancellationTokenSource())
            {
                var generationDialog = m_generationDialogViewModelFactory.Create(cancellationTokenSource);
                // generationDialog.ShowMessage is the callback through which the running report
                // sends its messages.
                m_reportsService.Run(report, generationDialog.ShowMessage, cancellationTokenSource.Token)
                                .ContinueWith(t =>
                                {
                                    // Because this runs on the UI task scheduler, result and error
                                    // are written on the UI thread, and Hide closes the dialog so
                                    // that the ShowModal call below returns. A cancelled task
                                    // leaves both values null.
                                    if (t.IsFaulted)
                                        error = t.Exception.UnpackSingleAggregatedOrSelf();
                                    else if (!t.IsCanceled)
                                        result = t.Result;
                                    generationDialog.Hide();
                                }, m_uiThreadSynchronizer.UITaskScheduler);
                // This call blocks until the continuation hides the dialog.
                m_dialogService.ShowModal(generationDialog);
            }

            // A run can fault with an OperationCanceledException instead of ending as cancelled;
            // that case is treated like an abort and nothing is shown.
            if (error != null && !(error is OperationCanceledException))
            {
                m_log.Error($"Report {report.Name} failed.", error);
                m_dialogService.MessageBox($"The report could not be made:\r\n{error.Message}", "Report", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Execution reaches here after an abort, since only a task that completed normally
            // sets result.
            if (result == null)
                return;

            // The copy is skipped without notice when no project is open, and it is made before
            // the preview opens.
            if (saveCopyToProjectAttachments && m_globalState.CurrentlyOpenProject != null)
                SaveCopy(report, result, m_globalState.CurrentlyOpenProject);

            m_dialogService.ShowModal(m_previewDialogViewModelFactory.Create(report, result));
        }

        private void SaveCopy(IReport report, IReportResult result, Models.IProject project)
        {
            // The name is the report name plus the current time as year-month-day and then hours,
            // minutes and seconds, with the time written without colons.
            var name = $"{report.Name} {m_timeProvider.Now:yyyy-MM-dd HHmmss}.pdf";
            // Every character that is not allowed in a file name, such as a "/" in the report
            // name, is replaced by "_".
            name = new string(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
            var path = m_tempFileSystemService.AllocateTempFile(name);
            try
            {
                result.SavePdfTo(path);
                m_projectAttachments.Import(project, path, true);
            }
            catch (Exception e)
            {
                // A failed save or import is logged and shown as a warning but not rethrown, so
                // the preview dialog still opens afterwards.
                m_log.Error("Saving the report to the project attachments failed.", e);
                m_dialogService.MessageBox($"The report could not be saved to the project attachments:\r\n{e.Message}", "Report", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                // The temporary file is freed whether or not the import succeeded.
                m_tempFileSystemService.FreeTempFile(path);
            }
        }
    }
}
