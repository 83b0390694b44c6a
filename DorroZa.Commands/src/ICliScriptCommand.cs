using DorroZa.Common;

namespace DorroZa.Commands
{
    /// <summary>
    /// A CLI script command whose result is the commands and their output as text.
    /// </summary>
    public interface ICliScriptCommand : ICommand<string>
    {
    }
}
