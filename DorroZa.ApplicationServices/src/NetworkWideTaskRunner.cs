/*
 * Runs one cancellable asynchronous operation at a time and exposes whether it is idle. Run marks
 * the runner busy, creates a fresh cancellation source and starts the caller's task with its
 * token. It then returns a separate task that mirrors that task's outcome. The continuation that
 * restores idleness and completes the returned task is scheduled on the UI task scheduler, so the
 * IsIdleChanged raised at completion runs there, while the one raised at start runs on the
 * caller's thread. CancelRunning cancels the token handed to the most recent run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Cli;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.ApplicationServices
{
    public class NetworkWideTaskRunner : INetworkWideTaskRunner
    {
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private bool m_isIdle;
        private CancellationTokenSource m_cancellationTokenSource;

        public NetworkWideTaskRunner(IUIThreadSynchronizer uiThreadSynchronizer)
        {
            if (uiThreadSynchronizer == null) throw new ArgumentNullException("uiThreadSynchronizer");
            m_isIdle = true;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
        }

        public bool IsIdle
        {
            get { return m_isIdle; }

            private set
            {
                // IsIdleChanged is raised only on an actual change of value.
                if (m_isIdle == value) return;
                m_isIdle = value;
                if (IsIdleChanged != null) IsIdleChanged();
            }
        }

        public event Action IsIdleChanged;

        public void CancelRunning()
        {
            // Does nothing before the first run; after a run ends, the old source is kept but each
            // new Run replaces it.
            if (m_cancellationTokenSource != null)
            {
                m_cancellationTokenSource.Cancel();
            }
        }

        public Task Run(Func<CancellationToken, Task> taskConstructor)
        {
            // A second Run while one is in progress throws rather than queueing.
            if (!IsIdle) throw new InvalidOperationException("Command runner is not idle");

            IsIdle = false;
            AllocateNewCancellationTokenSource();
            try
            {
                var taskCompletionSource = new TaskCompletionSource<object>();
                // IsIdle is set before the returned task completes, so code continuing from the
                // returned task sees the runner idle. On failure t.Exception is an
                // AggregateException and is passed whole, so the returned task's exception wraps
                // it a second time.
                taskConstructor(m_cancellationTokenSource.Token).ContinueWith(t =>
                {
                    IsIdle = true;
                    if (t.Status == TaskStatus.Canceled)
                    {
                        taskCompletionSource.SetCanceled();
                    }
                    else if (t.Exception != null)
                    {
                        taskCompletionSource.SetException(t.Exception);
                    }
                    else
                    {
                        taskCompletionSource.SetResult(null);
                    }
                }, m_uiThreadSynchronizer.UITaskScheduler);
                return taskCompletionSource.Task;
            }
            catch
            {
                // Reached when taskConstructor throws before returning a task; this restores
                // idleness so the runner can be used again.
                IsIdle = true;
                throw;
            }
        }

        public Task<T> Run<T>(Func<CancellationToken, Task<T>> taskConstructor)
        {
            if (!IsIdle) throw new InvalidOperationException("Command runner is not idle");

            IsIdle = false;
            AllocateNewCancellationTokenSource();
            try
            {
                var taskCompletionSource = new TaskCompletionSource<T>();
                taskConstructor(m_cancellationTokenSource.Token).ContinueWith(t =>
                {
                    IsIdle = true;
                    if (t.Status == TaskStatus.Canceled)
                    {
                        taskCompletionSource.SetCanceled();
                    }
                    else if (t.Exception != null)
                    {
                        taskCompletionSource.SetException(t.Exception);
                    }
                    else
                    {
                        // Result is read only on the success path, where the task has already
                        // completed.
                        taskCompletionSource.SetResult(t.Result);
                    }
                }, m_uiThreadSynchronizer.UITaskScheduler);
                return taskCompletionSource.Task;
            }
            catch
            {
                IsIdle = true;
                throw;
            }
        }

        /// <summary>
        /// Every run gets a new source, so a cancel requested during an earlier run does not carry
        /// into the next.
        /// </summary>
        private void AllocateNewCancellationTokenSource()
        {
            if (m_cancellationTokenSource != null)
            {
                m_cancellationTokenSource = new CancellationTokenSource();
            }

            m_cancellationTokenSource = new CancellationTokenSource();
        }
    }
}
