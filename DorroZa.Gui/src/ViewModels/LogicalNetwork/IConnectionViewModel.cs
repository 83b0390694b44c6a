/*
 * GraphX edge between logical node view models, carrying its IConnection model.
 */
using GraphX.PCL.Common.Interfaces;
using DorroZa.Models.LogicalNetwork;

namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
    public interface IConnectionViewModel : IGraphXEdge<INodeViewModel>
    {
        IConnection Model { get; }
    }
}
