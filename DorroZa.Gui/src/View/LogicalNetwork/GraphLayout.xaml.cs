/*
 * Binds GraphX's GraphArea to node and connection view models, stored in a QuikGraph bidirectional
 * graph.
 */
using GraphX.Controls;

using QuikGraph;

using DorroZa.Gui.ViewModels.LogicalNetwork;

namespace DorroZa.Gui.View.LogicalNetwork
{
    public class TopologyGraphLayout : GraphArea<INodeViewModel, IConnectionViewModel, BidirectionalGraph<INodeViewModel, IConnectionViewModel>>
    {
    }
}
