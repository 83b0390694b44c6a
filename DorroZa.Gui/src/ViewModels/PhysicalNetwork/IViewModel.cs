using System;
using System.Collections.Generic;
using System.Windows.Input;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
    /// <summary>
    /// Represents an oriented graph ("topology") view model.
    /// </summary>
    public interface IViewModel
    {
        /// <summary>
        /// Gets the graph data structure that we should layout and view.
        /// </summary>
        IGraph Graph { get; }

        ICommand AddDevice { get; }
        /// <summary>
        /// Raised so the view can scroll to one node; PanToFilteredNodes does the same for a set of
        /// nodes.
        /// </summary>
        event Action<INetworkNodeViewModel> PanToNodeEvent;
        event Action<IEnumerable<INetworkNodeViewModel>> PanToFilteredNodes;
        event Action AutoLayoutRequested;
        /// <summary>
        /// The GraphX logic core that drives layout of Graph.
        /// </summary>
        ILogicCore TheCore { get; }

        event Action<IViewModel, IConnectionViewModel> ConnectionAdded;
        event Action<IViewModel, IConnectionViewModel> ConnectionRemoved;
        event Action<IViewModel, INetworkNodeViewModel> NodeAdded;
        event Action<IViewModel, INetworkNodeViewModel> NodeRemoved;
        /// <summary>
        /// Raised when the whole graph is rebuilt, instead of a separate event for each node and
        /// connection.
        /// </summary>
        event Action GraphWasReset;
    }
}
