/*
 * Declares an adapter between GraphX graph controls and the physical network view models. The two
 * dictionaries pair node view models with vertex controls and connection view models with edge
 * controls, and the insert, add and remove methods act on those model and control pairs. A
 * delegate type for add-device events is declared alongside it.
 */
using System.Collections.Generic;
using GraphX.Controls;
using GraphX.Controls.Models;
using GraphX.PCL.Common.Enums;
using DorroZa.Gui.ViewModels.PhysicalNetwork;

namespace DorroZa.Gui.View.PhysicalNetwork
{
    public delegate void AddDeviceEventHandler(object sender, AddDeviceEventArgs args);

    public interface ITopologyViewAdapter
    {
        IGraphControlFactory ControlFactory { get; }

        /// <summary>
        /// Takes a vertex control plus two GraphX enums, one choosing the kind of control and one
        /// the edge direction. The results are typed only as object.
        /// </summary>
        IEnumerable<object> GetRelatedControls(
            VertexControl vc,
            GraphControlType graphControlType,
            EdgesType edgesType);

        void RemoveEdge(IConnectionViewModel connectionViewModel);

        void RemoveVertex(INetworkNodeViewModel networkNodeViewModel);

        void RemoveAllEdges();

        IEnumerable<INetworkNodeViewModel> ModelVertices { get; }

        IEnumerable<IConnectionViewModel> ModelEdges { get; }

        void InsertEdge(IConnectionViewModel item, EdgeControl ec);

        IDictionary<INetworkNodeViewModel, VertexControl> VertexList { get; }

        IDictionary<IConnectionViewModel, EdgeControl> EdgeList { get; }

        /// <summary>
        /// Unlike AddControlVertex, this overload takes only the node view model and no
        /// VertexControl.
        /// </summary>
        void AddLogicCoreVertex(INetworkNodeViewModel item);

        void AddControlVertex(INetworkNodeViewModel item, VertexControl vc);
    }
}
