/*
 * The top layer of a logical network, tied to its physical network model.
 */
using PhysicalNetwork = DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Models.LogicalNetwork
{
    public interface IRootLayer : IAbstractLayer
    {
        PhysicalNetwork.INetwork PhysicalNetworkModel { get; }
    }
}
