/*
 * Builds the view for one logical layer model.
 */
using DorroZa.Models.LogicalNetwork;

namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
    public interface ILayerViewModelFactory
    {
        ILayerViewModel Create(IAbstractLayer model);
    }
}
