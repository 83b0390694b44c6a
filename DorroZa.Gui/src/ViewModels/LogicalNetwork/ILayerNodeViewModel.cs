/*
 * Node view model whose Model is re-declared as an ILayerNode.
 */
using System.Windows;
using DorroZa.Models.LogicalNetwork;

namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
    public interface ILayerNodeViewModel : INodeViewModel
    {
        new ILayerNode Model { get; }
    }
}
