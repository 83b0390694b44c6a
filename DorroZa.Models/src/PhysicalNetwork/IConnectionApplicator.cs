/*
 * Applies LLDP connection items, listed per device node, to a physical network.
 */
using System.Collections.Generic;

namespace DorroZa.Models.PhysicalNetwork
{
    public interface IConnectionApplicator
    {
        void ApplyConnectionsOnNetwork(
                INetwork network,
                IDictionary<IDeviceNode, IList<LldpConnectionItem>> connections
        );
    }
}
