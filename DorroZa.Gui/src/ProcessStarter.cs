using System;
using System.Diagnostics;
using DorroZa.Common;

namespace DorroZa.Gui
{
    /// <summary>
    /// Starts processes through System.Diagnostics.Process.
    /// </summary>
    public class ProcessStarter : IProcessStarter
    {
        /// <summary>
        /// Without an explicit choice the shell is used unless a stream is redirected, since
        /// redirection needs a process started without it. Returns null when no new process was
        /// started, for example when the shell handed the file to a program already running.
        /// </summary>
        public IProcess Start(string command, string arguments,
                              bool redirectStandardInput = false, bool redirectStandardOutput = false, bool redirectStandardError = false,
                              string workingDirectory = null,
                              bool? useShellExecute = null)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));

            var startInfo = new ProcessStartInfo(command, arguments ?? string.Empty)
            {
                RedirectStandardInput = redirectStandardInput,
                RedirectStandardOutput = redirectStandardOutput,
                RedirectStandardError = redirectStandardError,
                UseShellExecute = useShellExecute ?? !(redirectStandardInput || redirectStandardOutput || redirectStandardError)
            };
            if (workingDirectory != null)
                startInfo.WorkingDirectory = workingDirectory;

            var process = Process.Start(startInfo);
            return process == null ? null : new ProcessWrapper(process);
        }
    }
}
