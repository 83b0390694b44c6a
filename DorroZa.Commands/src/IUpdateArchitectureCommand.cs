using DorroZa.Common;

namespace DorroZa.Commands
{
    /// <summary>
    /// A command that reads a vendor device's architecture, platform and product onto the node.
    /// </summary>
    public interface IUpdateArchitectureCommand : ICommand
    {
    }
}
