/*
 * Wraps a System.Diagnostics.Process so it can be used through IProcess, passing each member
 * straight to the wrapped process. The wrapper owns the process: disposing the wrapper disposes
 * the process.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace DorroZa.Common
{
    /// <inheritdoc />
    public class ProcessWrapper : IProcess
    {
        private readonly Process m_realProcess;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessWrapper"/> class.
        /// </summary>
        /// <param name="realProcess">The real process.</param>
        /// <exception cref="ArgumentNullException"><paramref name="realProcess"/> is <b>null</b>.</exception>
        public ProcessWrapper(Process realProcess)
        {
            if (realProcess == null)
            {
                throw new ArgumentNullException(nameof(realProcess));
            }

            m_realProcess = realProcess;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            m_realProcess.Dispose();
        }

        /// <inheritdoc />
        public event EventHandler Exited
        {
            add
            {
                m_realProcess.Exited += value;
                // Process raises Exited only when EnableRaisingEvents is true, so adding a handler
                // turns it on. Removing a handler leaves it on.
                m_realProcess.EnableRaisingEvents = true;
            }
            remove => m_realProcess.Exited -= value;
        }

        /// <inheritdoc />
        public TextReader StandardOutput => m_realProcess.StandardOutput;

        /// <inheritdoc />
        public void WaitForExit()
        {
            // Blocks the calling thread until the process ends, with no timeout.
            m_realProcess.WaitForExit();
        }

        /// <inheritdoc />
        public int ExitCode => m_realProcess.ExitCode;
    }
}
