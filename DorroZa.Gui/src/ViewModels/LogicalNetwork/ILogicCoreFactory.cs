/*
 * Builds an ILogicCore over the supplied IGraph.
 */
using DorroZa.Models.LogicalNetwork;

namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
    public interface ILogicCoreFactory
    {
        ILogicCore Create(IGraph graph);
    }
}
