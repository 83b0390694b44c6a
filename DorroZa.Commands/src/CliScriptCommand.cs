using System;
using System.Linq;
using System.Text;
using System.Threading;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.Cli;

namespace DorroZa.Commands
{
    /// <summary>
    /// Represents a command for issuing CLI commands on a device.
    /// </summary>
    public class CliScriptCommand : CancellableCommand<string>, ICliScriptCommand
    {
        /// <summary>
        /// Runs a multiline CLI script and returns the commands and their output as text.
        /// </summary>
        private readonly IVendorDeviceNode m_vendorDeviceNode;
        private readonly string m_commands;
        private readonly IScriptExecuter m_scriptExecuter;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
        private IDeviceReference m_deviceReference;
        private CommandOutput[] m_result;
        private Exception m_exception;

        /// <summary>
        /// Initializes a new instance of the <see cref="CliScriptCommand"/> class.
        /// </summary>
        /// <param name="vendorDeviceNode">The node to target.</param>
        /// <param name="commands">The (multiline) set of commands to execute.</param>
        /// <param name="scriptExecuter">Used to execute the script / commands.</param>
        /// <param name="deviceReferenceFactory">The device reference factory.</param>
        public CliScriptCommand(IVendorDeviceNode vendorDeviceNode, string commands, IScriptExecuter scriptExecuter, IDeviceReferenceFactory deviceReferenceFactory) : base(CancellationToken.None)
        {
            if (vendorDeviceNode == null)
            {
                throw new ArgumentNullException(nameof(vendorDeviceNode));
            }
            if (commands == null)
            {
                throw new ArgumentNullException(nameof(commands));
            }
            if (scriptExecuter == null)
            {
                throw new ArgumentNullException(nameof(scriptExecuter));
            }
            if (deviceReferenceFactory == null)
            {
                throw new ArgumentNullException(nameof(deviceReferenceFactory));
            }

            m_vendorDeviceNode = vendorDeviceNode;
            m_commands = commands;
            m_scriptExecuter = scriptExecuter;
            m_deviceReferenceFactory = deviceReferenceFactory;
        }

        #region CancellableCommand implementation [overrides]

        /// <summary>
        /// Implements a command that prepares to exectue CLI commands.
        /// </summary>
        protected override void DoPrepare()
        {
            m_result = null;
            m_exception = null;
            m_deviceReference = m_deviceReferenceFactory.Create(m_vendorDeviceNode);
        }

        /// <summary>
        /// Implements a command that executes CLI commands.
        /// </summary>
        /// <param name="commandStatusReporter">The command status reporter.</param>
        protected override string DoExecute(ICommandStatusReporter commandStatusReporter)
        {
            commandStatusReporter.ReportProgress(-1, "Executing CLI script...");

            try
            {
                // ToArray forces the executer's sequence here so any failure while enumerating is
                // caught below.
                m_result = m_scriptExecuter.Execute(m_deviceReference, m_commands, CancellationToken).ToArray();
            }
            catch (Exception e)
            {
                // Every exception, cancellation included, is captured and its message becomes the
                // result instead of propagating.
                m_exception = e;
            }

            commandStatusReporter.ReportProgress(-1, "Done executing CLI script...");

            // If the executer throws, m_result stays null and the exception message is returned;
            // otherwise each command block is joined with CRLF.
            return m_result == null ? m_exception.Message : string.Join("\r\n", m_result.Select(FormatOutput));
        }

        /// <summary>
        /// Formats one command as "&gt; cmd" followed by each non-empty output line prefixed with
        /// "&lt; ", e.g. output "a\n\nb" gives "&lt; a" and "&lt; b".
        /// </summary>
        private string FormatOutput(CommandOutput commandOutput)
        {
            var commandOutputAsInput = new StringBuilder();
            // Empty lines are dropped, so blank output yields only the command line.
            var commandOutputLines = commandOutput.Output.Split(new [] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var commandOutputLine in commandOutputLines)
            {
                commandOutputAsInput.AppendLine($"< {commandOutputLine}");
            }

            return $"> {commandOutput.Command}\r\n{commandOutputAsInput}";
        }

        #endregion
    }
}
