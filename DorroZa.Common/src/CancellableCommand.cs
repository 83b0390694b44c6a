/*
 * Base classes for commands that run in three steps, Prepare, Execute and Apply, and can be
 * cancelled through Cancel or through an external token. Prepare creates a fresh token source
 * linked to the external token, so cancelling either side cancels the token that subclasses read.
 * A Cancel that arrives before any source exists is remembered in a flag and applied when Prepare
 * creates the source, and Apply clears that flag. The generic class behaves the same way but
 * returns DoExecute's result.
 */
using System.Threading;

namespace DorroZa.Common
{
    /// <summary>Encapsulates a command that can be cancelled.</summary>
    public abstract class CancellableCommand : ICommand
    {
        /// <summary>
        /// Token supplied by the caller. Its cancellation flows into every linked source that
        /// Prepare creates.
        /// </summary>
        private readonly CancellationToken m_externalCancellationToken;
        /// <summary>
        /// Guards the token source and the flag against Cancel or IsCancelled being called from
        /// another thread.
        /// </summary>
        private readonly object m_cancelLock = new object();
        private CancellationTokenSource m_cancellationTokenSource;
        private bool m_cancelRequested;


        protected CancellableCommand(CancellationToken externalCancellationToken)
        {
            m_externalCancellationToken = externalCancellationToken;
        }


        /// <summary>
        /// Prepare must run first, because the source is created there.
        /// </summary>
        protected CancellationToken CancellationToken => m_cancellationTokenSource.Token;


        public void Prepare()
        {
            lock (m_cancelLock)
            {
                // Each Prepare disposes the previous source and makes a new one, so the command
                // can be prepared again for another run.
                m_cancellationTokenSource?.Dispose();
                m_cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(m_externalCancellationToken);

                // Carries over a cancel that was requested while no source existed yet.
                if (m_cancelRequested)
                {
                    m_cancellationTokenSource.Cancel();
                }
            }

            DoPrepare();
        }


        public void Execute(ICommandStatusReporter commandStatusReporter)
        {
            // Adds no cancellation check of its own, so DoExecute has to watch CancellationToken.
            DoExecute(commandStatusReporter);
        }

        public void Apply()
        {
            DoApply();

            // Clearing the flag after DoApply means a cancel requested before Prepare affects only
            // one run.
            m_cancelRequested = false; // reset the state
        }


        protected virtual void DoPrepare() { }

        protected virtual void DoApply() { }

        protected abstract void DoExecute(ICommandStatusReporter commandStatusReporter);


        /// <summary>Cancel the command.</summary>
        public void Cancel()
        {
            lock (m_cancelLock)
            {
                if (m_cancellationTokenSource != null)
                {
                    // Once a source exists, a cancel goes straight to it and the flag stays unset.
                    m_cancellationTokenSource.Cancel();
                }
                else
                {
                    // Prepare() not yet called, so we don't initially have a
                    // CancellationTokenSource -- nor a CancellationToken;
                    // set a flag that is being checke in Prepare()
                    m_cancelRequested = true;
                }
            }
        }


        public bool IsCancelled
        {
            get
            {
                lock (m_cancelLock)
                {
                    // True when a cancel is pending from before Prepare, or when the current
                    // source has been cancelled, including through the external token.
                    return m_cancelRequested || (m_cancellationTokenSource != null && m_cancellationTokenSource.IsCancellationRequested);
                }
            }
        }
        

        public bool IsCancellable => true;
    }

    /// <summary>Encapsulates a command that can be cancelled and returns a result.</summary>
    public abstract class CancellableCommand<T> : ICommand<T>
    {
        /// <summary>
        /// These members play the same roles as in the non-generic class: the caller's token, the
        /// lock, the linked source rebuilt on each Prepare, and the flag for a cancel made before
        /// Prepare.
        /// </summary>
        private readonly CancellationToken m_externalCancellationToken;
        private readonly object m_cancelLock = new object();
        private CancellationTokenSource m_cancellationTokenSource;
        private bool m_cancelRequested;


        protected CancellableCommand(CancellationToken externalCancellationToken)
        {
            m_externalCancellationToken = externalCancellationToken;
        }


        protected CancellationToken CancellationToken => m_cancellationTokenSource.Token;


        public void Prepare()
        {
            lock (m_cancelLock)
            {
                m_cancellationTokenSource?.Dispose();
                m_cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(
                    m_externalCancellationToken);

                if (m_cancelRequested)
                {
                    m_cancellationTokenSource.Cancel();
                }
            }

            DoPrepare();
        }


        /// <summary>
        /// Returns DoExecute's value directly; the command itself stores no result.
        /// </summary>
        public T Execute(ICommandStatusReporter commandStatusReporter)
        {
            return DoExecute(commandStatusReporter);
        }

        public void Apply()
        {
            DoApply();

            // As in the non-generic class, clearing the flag here limits a cancel made before
            // Prepare to a single run.
            m_cancelRequested = false; // reset the state
        }


        protected virtual void DoPrepare() { }

        protected virtual void DoApply() { }

        protected abstract T DoExecute(ICommandStatusReporter commandStatusReporter);


        /// <summary>Cancel the command.</summary>
        public void Cancel()
        {
            lock (m_cancelLock)
            {
                if (m_cancellationTokenSource != null)
                {
                    m_cancellationTokenSource.Cancel();
                }
                else
                {
                    // Prepare() not yet called, so we don't initially have a
                    // CancellationTokenSource -- nor a CancellationToken;
                    // set a flag that is being checke in Prepare()
                    m_cancelRequested = true;
                }
            }
        }


        public bool IsCancelled
        {
            get
            {
                lock (m_cancelLock)
                {
                    return m_cancelRequested || (m_cancellationTokenSource != null && m_cancellationTokenSource.IsCancellationRequested);
                }
            }
        }
        

        public bool IsCancellable => true;
    }
}
