using System;
using System.Collections.Concurrent;
using System.Threading;
using DorroZa.Common;
using log4net;

namespace DorroZa.Gui
{
    /// <summary>
    /// Runs the added actions one after the other on its own background thread. An action that
    /// throws is logged and the next one runs.
    /// </summary>
    public class SerializingBackgroundWorker : ISerializingBackgroundWorker
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(SerializingBackgroundWorker));

        private readonly BlockingCollection<Action> m_queue = new BlockingCollection<Action>();
        private readonly CancellationTokenSource m_exit = new CancellationTokenSource();
        private readonly Thread m_thread;
        private readonly bool m_allowImmediateExit;
        private bool m_disposed;

        /// <summary>
        /// With allowImmediateExit, Dispose drops the actions not yet started and does not wait
        /// for the running one.
        /// </summary>
        public SerializingBackgroundWorker(bool allowImmediateExit)
        {
            m_allowImmediateExit = allowImmediateExit;
            m_thread = new Thread(Run) { IsBackground = true, Name = nameof(SerializingBackgroundWorker) };
            m_thread.Start();
        }

        public void Add(Action task)
        {
            if (task == null) throw new ArgumentNullException(nameof(task));
            m_queue.Add(task);
        }

        public void Dispose()
        {
            if (m_disposed) return;
            m_disposed = true;

            m_queue.CompleteAdding();
            if (m_allowImmediateExit)
                m_exit.Cancel();
            else
                m_thread.Join();
        }

        private void Run()
        {
            try
            {
                foreach (var action in m_queue.GetConsumingEnumerable(m_exit.Token))
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        s_log.Error("A background action failed.", e);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
