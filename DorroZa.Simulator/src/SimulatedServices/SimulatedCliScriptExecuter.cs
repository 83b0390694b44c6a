/*
 * Stands in for CLI script execution. The script is split into lines on CRLF or LF, blank lines
 * are dropped, and each remaining line gets the same canned five-line output.
 */
using System.Collections.Generic;
using System.Threading;
using DorroZa.Services;
using DorroZa.Services.Cli;

namespace DorroZa.Simulator.SimulatedServices
{
    public class SimulatedCliScriptExecuter : IScriptExecuter
    {
        /// <summary>
        /// Results are produced lazily, so splitting waits until the caller enumerates. For
        /// example, "a\n\nb" yields two outputs, one for a and one for b.
        /// </summary>
        public IEnumerable<CommandOutput> Execute(IDeviceReference deviceReference, string commands,
            CancellationToken token)
        {
            foreach (var command in commands.Split(new[]
            {
                "\r\n",
                "\n"
            }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                yield return new CommandOutput
                {
                    Command = command,
                    Output =
                        "Simulated output line 1...\r\nSimulated output line 2...\r\nSimulated output line 3...\r\nSimulated output line 4...\r\nSimulated output line 5...\r\n"
                };
            }
        }
    }
}
