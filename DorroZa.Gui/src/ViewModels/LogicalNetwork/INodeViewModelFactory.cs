/*
 * Wraps one logical node model as a node view model.
 */
using System.Windows;
using DorroZa.Models.LogicalNetwork;

namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
    public interface INodeViewModelFactory
    {
        INodeViewModel Create(INode node);
    }
}
