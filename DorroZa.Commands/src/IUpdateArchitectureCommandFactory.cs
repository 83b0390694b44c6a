/*
 * Builds an update-architecture command for a vendor device node, observing the given cancellation
 * token.
 */
using System.Threading;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Commands
{
    public interface IUpdateArchitectureCommandFactory
    {
        IUpdateArchitectureCommand Create(IVendorDeviceNode vendorDeviceNode, CancellationToken cancellationToken);
    }
}
