/*
 * Builds a bool-returning backup command for a device, bound to an externally supplied
 * cancellation token.
 */
using System.Threading;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Commands
{
    public interface IBackupCommandFactory
    {
        ICommand<bool> Create(IDeviceNode node, CancellationToken externalCancellationToken);
    }
}
