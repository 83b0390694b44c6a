/*
 * A GraphX logic core over the bidirectional graph of node and connection view models.
 */
using GraphX.PCL.Logic.Models;
using QuikGraph;

namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
    public class LogicCore : GXLogicCore<INodeViewModel, IConnectionViewModel, BidirectionalGraph<INodeViewModel, IConnectionViewModel>>, ILogicCore
    {
        /// <summary>
        /// The cast throws InvalidCastException unless the graph is a BidirectionalGraph.
        /// </summary>
        public LogicCore(IMutableBidirectionalGraph<INodeViewModel, IConnectionViewModel> graph)
            : base((BidirectionalGraph<INodeViewModel, IConnectionViewModel>)graph)
        {}
    }
}
