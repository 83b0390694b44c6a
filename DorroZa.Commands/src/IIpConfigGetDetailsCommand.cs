using DorroZa.Common;

namespace DorroZa.Commands
{
    /// <summary>
    /// A command that reads a device's hostname and location over IP config onto the node.
    /// </summary>
    public interface IIpConfigGetDetailsCommand : ICommand
    {
    }
}
