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
        private volatile bool m_cancelled;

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
                // The delegate doubles as the lock object, so Cancel cannot use a handle being
                // created or disposed.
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
                    // The handle is signalled by Cancel, letting the action stop waiting.
                    m_executeAbortable?.Invoke(commandStatusReporter, m_abortHandle);
                }
            }
            catch (Exception e)
            {
                // With a handler present, the error is held back and reported later by Apply.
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
            // The handler replaces the apply action on failure, and its own exceptions are
            // ignored.
            if (m_exceptionObject != null)
            {
                try
                {
                    m_exception(m_exceptionObject);
                }
                catch (Exception)
                {
                    // Swallow
                }
            }
            else
            {
                m_apply?.Invoke();
            }

            // The handle lives from one Prepare to the next Apply.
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
