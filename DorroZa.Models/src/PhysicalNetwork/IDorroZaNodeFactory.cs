/*
 * Creates a DorroZa node for the given physical network.
 */
namespace DorroZa.Models.PhysicalNetwork
{
    public interface IDorroZaNodeFactory
    {
        IDorroZaNode Create(INetwork network);
    }
}
