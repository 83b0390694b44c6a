/*
 * Builds a cancellable command for a device node whose result is a list of LldpConnectionItem
 * entries.
 */
using System.Collections.Generic;
using System.Threading;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Commands
{
    public interface IGetConnectionCommandFactory
    {
        ICommand<IList<LldpConnectionItem>> Create(IDeviceNode node, CancellationToken cancellationToken);
    }
}
