using GraphX.PCL.Common.Interfaces;
using QuikGraph;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
    /// <summary>
    /// The GraphX logic core that lays out the physical network graph.
    /// </summary>
    public interface ILogicCore : IGXLogicCore<INetworkNodeViewModel, IConnectionViewModel, BidirectionalGraph<INetworkNodeViewModel, IConnectionViewModel>>
    {
    }
}
