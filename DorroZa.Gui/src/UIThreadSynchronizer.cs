using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using DorroZa.Common;

namespace DorroZa.Gui
{
    /// <summary>
    /// Runs code on the thread of the given dispatcher, which is the UI thread when the dispatcher
    /// comes from the application. Calls made on that thread already run inline.
    /// </summary>
    public class UIThreadSynchronizer : IUIThreadSynchronizer
    {
        private readonly Dispatcher m_dispatcher;

        public UIThreadSynchronizer(Dispatcher dispatcher, TaskScheduler uiTaskScheduler)
        {
            if (dispatcher == null) throw new ArgumentNullException(nameof(dispatcher));
            if (uiTaskScheduler == null) throw new ArgumentNullException(nameof(uiTaskScheduler));

            m_dispatcher = dispatcher;
            UITaskScheduler = uiTaskScheduler;
        }

        public TaskScheduler UITaskScheduler { get; }

        public T Call<T>(Func<T> expr, bool highPriority = false)
        {
            if (m_dispatcher.CheckAccess())
                return expr();
            return (T)m_dispatcher.Invoke(GetPriority(highPriority), expr);
        }

        public void Call(Action expr, bool highPriority = false)
        {
            if (m_dispatcher.CheckAccess())
                expr();
            else
                m_dispatcher.Invoke(GetPriority(highPriority), expr);
        }

        /// <summary>
        /// Always queued, even on the UI thread, so the caller goes on before expr runs.
        /// </summary>
        public void CallAsync(Action expr, bool highPriority = false)
        {
            m_dispatcher.BeginInvoke(GetPriority(highPriority), expr);
        }

        /// <summary>
        /// Each round lets the dispatcher work off what is queued down to background priority;
        /// between rounds the thread sleeps briefly, so waiting on another thread does not spin.
        /// </summary>
        public void RunFramesUntil(Func<bool> predicate)
        {
            while (!predicate())
            {
                var frame = new DispatcherFrame();
                m_dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                if (!predicate())
                    Thread.Sleep(10);
            }
        }

        private static DispatcherPriority GetPriority(bool highPriority)
        {
            return highPriority ? DispatcherPriority.Send : DispatcherPriority.Normal;
        }
    }
}
