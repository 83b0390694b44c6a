/*
 * Holds one cancellation source per query. Dispose sets IsCancelled before signalling the token,
 * so code reacting to the cancellation already sees the flag as true; the source is then released.
 */
using System.Threading;

namespace DorroZa.Gui.ViewModels.BottomTabs.CommunicationSummary
{
    public class Query
    {
        public Query()
        {
            CancellationTokenSource = new CancellationTokenSource();
        }

        public CancellationTokenSource CancellationTokenSource { get; }

        public bool IsCancelled { get; private set; } = false;

        public void Dispose()
        {
            IsCancelled = true;
            CancellationTokenSource.Cancel();
            CancellationTokenSource.Dispose();
        }
    }
}
