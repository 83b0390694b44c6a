/*
 * Ties the signal strength lookup to the time the popup is open. Opening starts
 * GetSignalStrengthsAsync on the IConnectionViewModel data context with a fresh cancellation
 * token, and closing cancels the lookup and waits for it to finish.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Practices.ServiceLocation;
using log4net;
using DorroZa.Gui.ViewModels.PhysicalNetwork.ConnectionProperties;
using Popup = System.Windows.Controls.Primitives.Popup;

namespace DorroZa.Gui.View.PhysicalNetwork
{
    public partial class ConnectionPopup : Popup
    {
        private CancellationTokenSource m_cancellationTokenSource;
        private Task m_getSignalStrengthTask;

        public ConnectionPopup()
        {
            InitializeComponent();
            Opened += OnOpenedPopup;
            Closed += OnClosedPopup;
        }

        private void OnOpenedPopup(object sender, EventArgs e)
        {
            // The cast throws if DataContext is not an IConnectionViewModel, so DataContext must
            // be set before the popup opens.
            var connectionViewModel = (IConnectionViewModel) DataContext;
            m_cancellationTokenSource = new CancellationTokenSource();
            m_getSignalStrengthTask = connectionViewModel.GetSignalStrengthsAsync(m_cancellationTokenSource.Token);
        }

        private void OnClosedPopup(object sender, EventArgs e)
        {
            m_cancellationTokenSource.Cancel();
            try
            {
                // Blocks the closing thread until the task stops; failures other than cancellation
                // are logged, not rethrown.
                m_getSignalStrengthTask.Wait();
            }
            catch (OperationCanceledException)
            {
            }
           
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILog>().Error("Error when cancelling GetSignalStrengthAsync.", ex);
            }
        }
    }
}
