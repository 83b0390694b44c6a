/*
 * Builds an update-connections command for a device node, cancellable through the given token.
 */
using System.Threading;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Commands
{
    public interface IUpdateConnectionsCommandFactory
    {
        ICommand Create(IDeviceNode node, CancellationToken cancellationToken);
    }
}
