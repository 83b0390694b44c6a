/*
 * Declares an asynchronous refresh of a network. Overloads cover the whole network, an explicit
 * set of device nodes, or the nodes a predicate selects, and each takes a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Models.PhysicalNetwork;
using System.Collections.Generic;

namespace DorroZa.ApplicationServices.Snmp
{
    public interface IService
    {
        Task Refresh(INetwork network, CancellationToken cancellationToken);
        Task Refresh(INetwork network, IEnumerable<IDeviceNode> selection, CancellationToken cancellationToken);
        Task Refresh(INetwork network, Func<IDeviceNode, bool> selector, CancellationToken cancellationToken);
    }
}
