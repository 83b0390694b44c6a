/*
 * Binds GraphX's layout logic core to the graph of node and connection view models; the
 * constructor only hands that graph to the base class.
 */
using DorroZa.Common;
using GraphX.Measure;
using GraphX.PCL.Logic.Algorithms.LayoutAlgorithms;
using GraphX.PCL.Logic.Algorithms.OverlapRemoval;
using GraphX.PCL.Logic.Models;
using QuikGraph;
using QuikGraph.Algorithms.Observers;
using QuikGraph.Algorithms.Search;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
  /// <summary>
  /// GraphX logic core for the node and edge view model graph.
  /// </summary>
  public class LogicCore : GXLogicCore<INetworkNodeViewModel, IConnectionViewModel, BidirectionalGraph<INetworkNodeViewModel, IConnectionViewModel>>, ILogicCore
  {
    /// <summary>
    /// The graph must actually be a BidirectionalGraph of these types, since the explicit cast
    /// throws InvalidCastException for any other implementation.
    /// </summary>
    public LogicCore(IMutableBidirectionalGraph<INetworkNodeViewModel, IConnectionViewModel> graph) 
      : base((BidirectionalGraph<INetworkNodeViewModel, IConnectionViewModel>)graph) 
    {
    }
  }
}
