/*
 * Wraps a node model in a node view model, handing it the topology view model that is passed in.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
    public interface IDorroZaNodeViewModelFactory
    {
        IDorroZaNodeViewModel Create(IViewModel topologyViewModel, IDorroZaNode node);
    }
}
