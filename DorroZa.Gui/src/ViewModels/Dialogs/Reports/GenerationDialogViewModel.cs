/*
 * Backs a progress dialog for report generation that a background job drives. The job passes in
 * its CancellationTokenSource, so the Abort command cancels the job that owns it. ShowMessage can
 * be called from any thread because it marshals the status update onto the UI thread. Hide closes
 * the dialog through the CloseDialog command inherited from the base class, which must be set
 * before Hide is called. The factory holds the shared UI-thread synchronizer and checks that it is
 * not null, because the view model's constructor does not.
 */
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using GalaSoft.MvvmLight.CommandWpf;
using DorroZa.Common;

namespace DorroZa.Gui.ViewModels.Dialogs.Reports
{
    public class GenerationDialogViewModel : DialogViewModelBase, IGenerationDialogViewModel
    {
        public GenerationDialogViewModel(CancellationTokenSource cancellationTokenSource, IUIThreadSynchronizer uiThreadSynchronizer)
        {
            if (cancellationTokenSource == null) throw new ArgumentNullException("cancellationTokenSource");
            Abort = new RelayCommand(DoAbort);
            m_cancellationTokenSource = cancellationTokenSource;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
        }

        private void DoAbort()
        {
            // Cancellation only signals the token; the generating code has to observe it for the
            // work to stop.
            m_cancellationTokenSource.Cancel();
        }

        public ICommand Abort { get; }

        /// <summary>
        /// Status has no setter, so ShowMessage raises its change notification by hand after
        /// writing the field.
        /// </summary>
        public string Status
        {
            get { return m_status; }
        }

        public void Hide()
        {
            CloseDialog.Execute(null);
        }
        
        public void ShowMessage(string message)
        {
            // The field write and the notification both run on the UI thread, so bindings never
            // see a change raised from a worker thread.
            m_uiThreadSynchronizer.CallAsync(
                delegate
                {
                    m_status = message;
                    RaisePropertyChanged(() => Status);
                });
        }

        private readonly CancellationTokenSource m_cancellationTokenSource;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;

        /// <summary>
        /// This text is shown until the first ShowMessage call has been processed.
        /// </summary>
        private string m_status = "Idle...";
    }
    public class GenerationDialogViewModelFactory : IGenerationDialogViewModelFactory
    {
        public GenerationDialogViewModelFactory(IUIThreadSynchronizer uiThreadSynchronizer)
        {
            if (uiThreadSynchronizer == null) throw new ArgumentNullException("uiThreadSynchronizer");

            m_uiThreadSynchronizer = uiThreadSynchronizer;
        }

        public IGenerationDialogViewModel Create(CancellationTokenSource cancellationTokenSource)
        {
            return new GenerationDialogViewModel(cancellationTokenSource, m_uiThreadSynchronizer);
        }
        
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
    }
}
