using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using DorroZa.Cli;
using DorroZa.Cli.Commands;
using VendorBranding;

namespace DorroZa.Services.Cli
{
    /// <summary>
    /// Executes device scripts.
    /// </summary>
    /// <seealso cref="DorroZa.Services.Cli.IScriptExecuter" />
    public class ScriptExecuter : IScriptExecuter
    {
        private readonly IInterpreterFactory m_interpreterFactory;
        private readonly IVendor m_vendor;

        public ScriptExecuter(IInterpreterFactory interpreterFactory, IVendor vendor)
        {
            if (interpreterFactory == null)
            {
                throw new ArgumentNullException(nameof(interpreterFactory));
            }

            if (vendor == null)
            {
                throw new ArgumentNullException(nameof(vendor));
            }

            m_interpreterFactory = interpreterFactory;
            m_vendor = vendor;
        }

        /// <summary>
        /// Executes the specified commands on a device.
        /// </summary>
        /// <param name="deviceReference">The device.</param>
        /// <param name="commands">The commands.</param>
        /// <returns>The command outputs.</returns>
        public IEnumerable<CommandOutput> Execute(
            IDeviceReference deviceReference,
            string commands,
            CancellationToken token)
        {            
            // Each call creates and connects its own interpreter, separate from the sessions
            // cached by InterpreterService, and disposes it (closing the session) when done.
            using (var interpreter = m_interpreterFactory.Create(deviceReference.Model))
            {
                interpreter.Connect(
                    token,
                    deviceReference.IpAddress.ToString(),
                    m_vendor.Devices.AdminUsername(deviceReference.Model),
                    deviceReference.AdminPassword);            

                // Splits on CRLF or LF and drops blank lines, so "a\r\n\r\nb" becomes ["a","b"]. All
                // lines run as one GenericCommand.
                var commandArray = commands.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);            
                var results = interpreter.Execute(() => new GenericCommand(commandArray), token);

                // The mapping is lazy and runs when the caller enumerates. Output lines are joined
                // with CRLF.
                return results.Select(co => new CommandOutput()
                {
                    Command = co.Command,
                    Output = string.Join("\r\n", co.Output)
                });
            }
        }
    }
}
