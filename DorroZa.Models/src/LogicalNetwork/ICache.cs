/*
 * Maps physical nodes to logical device nodes and physical connections to logical connections,
 * with paired Get, Set and Clear operations for each kind of key.
 */
using PhysicalNetwork = DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Models.LogicalNetwork
{
    public interface ICache
    {
        IDeviceNode Get(PhysicalNetwork.INetworkNode networkNode);
        void Set(PhysicalNetwork.INetworkNode networkNode, [Escape] IDeviceNode deviceNode);
        void Clear(PhysicalNetwork.INetworkNode networkNode);

        IConnection Get(PhysicalNetwork.IConnection physicalConnection);
        void Set(PhysicalNetwork.IConnection physicalConnection, [Escape] IConnection connection);
        void Clear(PhysicalNetwork.IConnection physicalConnection);
    }
}
