/*
 * Builds a get-ports command for a device node, cancellable through the given token.
 */
using System.Threading;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Commands
{
    public interface IGetPortsCommandFactory
    {
        ICommand Create(IDeviceNode node, CancellationToken cancellationToken);
    }
}
