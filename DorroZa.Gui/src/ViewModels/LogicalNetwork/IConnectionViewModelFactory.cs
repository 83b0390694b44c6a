/*
 * Builds a connection view model between two node view models for one IConnection.
 */
using DorroZa.Models.LogicalNetwork;

namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
    public interface IConnectionViewModelFactory
    {
        IConnectionViewModel Create(INodeViewModel source, INodeViewModel target, IConnection connection);
    }
}
