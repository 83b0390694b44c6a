/*
 * Creates the logical device node for a physical node inside a given parent layer.
 */
using PhysicalNetwork = DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Models.LogicalNetwork
{
    public interface IDeviceNodeFactory
    {
        IDeviceNode Create(
            IAbstractLayer parentLayer,
            PhysicalNetwork.INetworkNode networkNode
        );
    }
}
