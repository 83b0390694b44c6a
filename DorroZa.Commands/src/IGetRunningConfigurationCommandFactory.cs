/*
 * Builds a running-configuration command for a known device node, observing the given cancellation
 * token.
 */
using System.Threading;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Commands
{
    public interface IGetRunningConfigurationCommandFactory
    {
        IGetRunningConfigurationCommand Create(IKnownDeviceNode node, CancellationToken cancellationToken);
    }
}
