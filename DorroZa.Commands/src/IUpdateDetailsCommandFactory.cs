/*
 * Builds an update-details command for a device node, typed so that callers can reach Result.
 */
using System.Threading;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Commands
{
    public interface IUpdateDetailsCommandFactory
    {
        IUpdateDetailsCommand Create(IDeviceNode node, CancellationToken cancellationToken);
    }
}
