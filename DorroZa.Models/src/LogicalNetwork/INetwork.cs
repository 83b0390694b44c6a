/*
 * A logical network: a root layer of nodes, plus the physical network it is built over and a name.
 */
using PhysicalNetwork = DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Models.LogicalNetwork
{
    public interface INetwork
    {
        IRootLayer RootLayer { get; }

        #region Mirror of physical network
        PhysicalNetwork.INetwork PhysicalNetwork { get; }
        string Name { get; }
        #endregion
    }
}
