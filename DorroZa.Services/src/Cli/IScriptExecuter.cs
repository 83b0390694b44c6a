/*
 * Declares running a command string on a device, yielding command outputs.
 */
using System.Collections.Generic;
using System.Threading;

namespace DorroZa.Services.Cli
{
    public interface IScriptExecuter
    {
        IEnumerable<CommandOutput> Execute(IDeviceReference deviceReference, string commands, CancellationToken token);
    }
}
