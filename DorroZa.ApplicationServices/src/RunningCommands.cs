/*
 * Tracks the commands currently running in a list guarded by one lock, and keeps a separate count
 * of the cancellable ones so that HasCancellableCommandChanged is raised when that count is one
 * after Register or zero after Unregister. Readers get array snapshots taken under the lock, so
 * enumerating them never sees the list being changed by another thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.Common;

namespace DorroZa.ApplicationServices
{
    public class RunningCommands : IRunningCommands
    {
        private readonly object m_lock = new object();

        private readonly IList<ICommandBase> m_commands = new List<ICommandBase>();

        /// <summary>
        /// Changed only under m_lock, where it also decides whether to raise the event;
        /// HasCancellableCommand does not read it and rescans a snapshot instead.
        /// </summary>
        private int m_numberOfCancellableCommandsRunning;

        public void Register(ICommandBase command)
        {
            bool hasCancellableCommandChanged;
            lock (m_lock)
            {
                m_commands.Add(command);
                if (command.IsCancellable)
                    m_numberOfCancellableCommandsRunning++;
                hasCancellableCommandChanged = m_numberOfCancellableCommandsRunning == 1;
            }
            // Raised after leaving the lock, so handlers run without holding it and can call back
            // into this object.
            if (hasCancellableCommandChanged)
                HasCancellableCommandChanged?.Invoke(this);
        }

        public void Unregister(ICommandBase command)
        {
            bool hasCancellableCommandChanged;
            lock (m_lock)
            {
                m_commands.Remove(command);
                if (command.IsCancellable)
                    m_numberOfCancellableCommandsRunning--;
                hasCancellableCommandChanged = m_numberOfCancellableCommandsRunning == 0;
            }
            if (hasCancellableCommandChanged)
                HasCancellableCommandChanged?.Invoke(this);
        }

        public IEnumerable<ICommandBase> CurrentRunningCommands
        {
            get
            {
                ICommandBase[] currentCommands;
                lock (m_lock)
                    currentCommands = m_commands.ToArray();

                return currentCommands;
            }
        }

        public IEnumerable<T> GetRunningCommandsOfType<T>()
            where T : ICommandBase
        {
            return CurrentRunningCommands.OfType<T>();
        }

        public bool HasCancellableCommand => CurrentRunningCommands.Any(c => c.IsCancellable);

        public event Action<IRunningCommands> HasCancellableCommandChanged;
    }
}
