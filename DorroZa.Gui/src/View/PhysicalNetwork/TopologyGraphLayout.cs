/*
 * GraphX graph area over a QuikGraph bidirectional graph of node and connection view models.
 */
using QuikGraph;
using DorroZa.Gui.ViewModels.PhysicalNetwork;
using GraphX.Controls;

namespace DorroZa.Gui.View.PhysicalNetwork
{
	public class TopologyGraphLayout : GraphArea<INetworkNodeViewModel, IConnectionViewModel, BidirectionalGraph<INetworkNodeViewModel, IConnectionViewModel>>
	{
	}
}
