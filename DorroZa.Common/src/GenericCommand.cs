/*
 * Commands assembled from delegates and run in the order Prepare, Execute, Apply. The constructor
 * chosen decides the kind. One takes an execute delegate without a wait handle and cannot be
 * cancelled. The other hands execute a ManualResetEvent that Prepare creates and Cancel sets, so
 * the delegate can wait on it or poll it. When an exception handler is given, an exception from
 * execute is stored and passed to that handler in Apply instead of calling apply; without a
 * handler the exception propagates. The generic class also keeps execute's result and passes it to
 * apply.
 */
using System;
using System.Threading;

namespace DorroZa.Common
{
    public class GenericCommand : ICommand
    {
        private readonly Action m_prepare;
        private readonly Action<ICommandStatusReporter> m_execute;
        private readonly Action<ICommandStatusReporter, WaitHandle> m_executeAbortable;
        private readonly Action m_apply;
        private readonly Action<Exception> m_exception;
        /// <summary>
        /// Set by Cancel and never cleared, so IsCancelled stays true for the rest of the object's
        /// life.
        /// </summary>
        private volatile bool m_cancelled;

        /// <summary>
        /// Exists only in the cancellable form, from Prepare until Apply disposes it.
        /// </summary>
        private ManualResetEvent m_abortHandle;
        private Exception m_exceptionObject;


        /// <summary>Constructor for simple command with no support for cancellation.</summary>
        public GenericCommand(Action prepare = null, Action<ICommandStatusReporter> execute = null, Action apply = null, Action<Exception> exception = null)
        {
            m_prepare = prepare;
            m_execute = execute;
            m_apply = apply;
            m_exception = exception;
        }

        /// <summary>Constructor for a cancellable command.</summary>
        public GenericCommand(Action prepare = null, Action<ICommandStatusReporter, WaitHandle> execute = null, Action apply = null, Action<Exception> exception = null)
        {
            m_prepare = prepare;
            m_executeAbortable = execute;
            m_apply = apply;
            m_exception = exception;
        }


        public void Prepare()
        {
            if (m_executeAbortable != null)
            {
                // The execute delegate object doubles as the lock shared with Cancel and Apply, so
                // Cancel cannot set the handle while it is being replaced or disposed.
                lock (m_executeAbortable)
                {
                    m_abortHandle = new ManualResetEvent(false);
                }
            }

            m_prepare?.Invoke();
        }


        public void Execute(ICommandStatusReporter commandStatusReporter)
        {
            try
            {
                if (m_execute != null)
                {
                    m_execute(commandStatusReporter);
                }
                else
                {
                    // The cancellable form receives the handle created in Prepare, which is null
                    // if Prepare was not called.
                    m_executeAbortable?.Invoke(commandStatusReporter, m_abortHandle);
                }
            }
            catch (Exception e)
            {
                // With a handler, the exception is kept for Apply instead of being thrown, so
                // Execute returns normally.
                if (m_exception != null)
                {
                    m_exceptionObject = e;
                }
                else
                {
                    throw;
                }
            }
        }


        public void Apply()
        {
            if (m_exceptionObject != null)
            {
                // Exceptions thrown by the handler itself are ignored. The stored exception is
                // then cleared, so a later Apply runs the apply delegate again.
                try
                {
                    m_exception(m_exceptionObject);
                }
                catch (Exception)
                {
                    // Swallow
                }

                m_exceptionObject = null;
            }
            else
            {
                // The apply delegate runs only when Execute finished without a stored exception.
                m_apply?.Invoke();
            }

            if (m_abortHandle != null)
            {
                lock (m_executeAbortable)
                {
                    m_abortHandle.Dispose();
                    m_abortHandle = null;
                }
            }
        }


        public void Cancel()
        {
            m_cancelled = true;

            if (m_executeAbortable != null)
            {
                lock (m_executeAbortable)
                {
                    // A handle exists only between Prepare and Apply. A Cancel outside that window
                    // only sets the flag.
                    m_abortHandle?.Set();
                }
            }
        }


        public bool IsCancelled => m_cancelled;


        /// <summary>
        /// Depends only on which constructor was used.
        /// </summary>
        public bool IsCancellable => m_executeAbortable != null;
    }
}

namespace DorroZa.Common
{
    /// <summary>
    /// Follows the same lifecycle as the non-generic command, except that execute returns a value
    /// and apply receives it.
    /// </summary>
    public class GenericCommand<T> : ICommand
    {
        private readonly Action m_prepare;
        private readonly Func<ICommandStatusReporter, T> m_execute;
        private readonly Func<ICommandStatusReporter, WaitHandle, T> m_executeAbortable;
        private readonly Action<T> m_apply;
        private readonly Action<Exception> m_exception;
        /// <summary>
        /// Holds the last result, which stays at its default until an Execute succeeds and is not
        /// reset between runs.
        /// </summary>
        private T m_result;
        private ManualResetEvent m_abortHandle;
        private Exception m_exceptionObject;
        private volatile bool m_cancelled;

        public GenericCommand(Action prepare = null, Func<ICommandStatusReporter, T> execute = null, Action<T> apply = null, Action<Exception> exception = null)
        {
            m_prepare = prepare;
            m_execute = execute;
            m_apply = apply;
            m_exception = exception;
            m_result = default(T);
        }

        public GenericCommand(Action prepare = null, Func<ICommandStatusReporter, WaitHandle, T> execute = null, Action<T> apply = null, Action<Exception> exception = null)
        {
            m_prepare = prepare;
            m_executeAbortable = execute;
            m_apply = apply;
            m_exception = exception;
        }

        public void Prepare()
        {
            if (m_executeAbortable != null)
            {
                lock (m_executeAbortable)
                {
                    m_abortHandle = new ManualResetEvent(false);
                }
            }

            m_prepare?.Invoke();
        }

        public void Execute(ICommandStatusReporter commandStatusReporter)
        {
            // With neither delegate, Execute does nothing and Apply later passes the current
            // result, the default unless an earlier run set it.
            if (m_execute == null && m_executeAbortable == null)
                return; // nothing to execute

            try
            {
                if (m_execute != null)
                {
                    m_result = m_execute(commandStatusReporter);
                }
                else if (m_executeAbortable != null)
                {
                    m_result = m_executeAbortable(commandStatusReporter, m_abortHandle);
                }
            }
            catch (Exception ex)
            {
                if (m_exception != null)
                {
                    m_exceptionObject = ex;
                }
                else
                {
                    throw;
                }
            }
        }

        public void Apply()
        {
            if (m_exceptionObject != null)
            {
                try
                {
                    m_exception(m_exceptionObject);
                }
                catch (Exception)
                {
                }

                m_exceptionObject = null;
            }
            else
            {
                // Receives the value from the most recent successful Execute.
                m_apply?.Invoke(m_result);
            }

            if (m_abortHandle != null)
            {
                lock (m_executeAbortable)
                {
                    m_abortHandle.Dispose();
                    m_abortHandle = null;
                }
            }
        }

        public void Cancel()
        {
            m_cancelled = true;

            if (m_executeAbortable != null)
            {
                lock (m_executeAbortable)
                {
                    m_abortHandle?.Set();
                }
            }
        }

        public bool IsCancelled => m_cancelled;

        public bool IsCancellable => m_executeAbortable != null;
    }
}
