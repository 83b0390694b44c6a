using GraphX.PCL.Common.Interfaces;
using QuikGraph;

namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
    /// <summary>
    /// The GraphX logic core that lays out the graph of one logical layer.
    /// </summary>
    public interface ILogicCore : IGXLogicCore<INodeViewModel, IConnectionViewModel, BidirectionalGraph<INodeViewModel, IConnectionViewModel>>
    {
    }
}
