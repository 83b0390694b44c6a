/*
 * Pairs a cancellation token source with a flag, so that callbacks already queued for a request
 * can see that the request was abandoned.
 */
using System.Threading;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice.CommunicationDetails
{
    public class Query
    {
        public Query()
        {
            CancellationTokenSource = new CancellationTokenSource();
        }

        public CancellationTokenSource CancellationTokenSource { get; }

        public bool IsCancelled { get; private set; }

        public void Dispose()
        {
            // The flag is set before Cancel so that a continuation that has already started still
            // sees the abandonment through IsCancelled.
            IsCancelled = true;
            CancellationTokenSource.Cancel();
            CancellationTokenSource.Dispose();
        }
    }
}
