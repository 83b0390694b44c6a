/*
 * Forwards status progress to ProgressEvent subscribers on the UI thread by queueing the
 * invocation through the synchronizer, so ReportProgress can be called from any thread.
 */
using System;
using DorroZa.Common;

namespace DorroZa.ApplicationServices
{
    public class StatusReporter : IStatusReporter
    {
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;

        public StatusReporter(IUIThreadSynchronizer uiThreadSynchronizer)
        {
            if (uiThreadSynchronizer == null)
                throw new ArgumentNullException(nameof(uiThreadSynchronizer));
            m_uiThreadSynchronizer = uiThreadSynchronizer;
        }

        public void ReportProgress(StatusProgressEvent statusProgressEvent)
        {
            // ProgressEvent is read when the queued call runs, not when it is queued.
            m_uiThreadSynchronizer.CallAsync(() => ProgressEvent?.Invoke(statusProgressEvent));
        }

        public event Action<StatusProgressEvent> ProgressEvent;
    }
}
