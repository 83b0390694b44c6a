using DorroZa.Common;

namespace DorroZa.Commands
{
    /// <summary>
    /// A command that deletes a stored configuration.
    /// </summary>
    public interface IDeleteConfigurationCommand : ICommand
    {
    }
}
