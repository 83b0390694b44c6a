/*
 * Creates a named logical network over a given physical network.
 */
using PhysicalNetwork = DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Models.LogicalNetwork
{
    public interface INetworkFactory
    {
        INetwork Create([Escape] string name, [Escape] PhysicalNetwork.INetwork physicalNetwork);
    }
}
