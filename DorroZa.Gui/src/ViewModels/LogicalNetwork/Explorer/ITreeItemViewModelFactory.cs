/*
 * Wraps one logical layer as an explorer tree node.
 */
using DorroZa.Models.LogicalNetwork;

namespace DorroZa.Gui.ViewModels.LogicalNetwork.Explorer
{
    public interface ITreeItemViewModelFactory
    {
        ITreeItemViewModel Create(IAbstractLayer layer);
    }
}
