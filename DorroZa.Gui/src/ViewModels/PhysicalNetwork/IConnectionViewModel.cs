/*
 * GraphX edge between physical network node view models, with a visibility flag, a description and
 * its IConnection model.
 */
using GraphX.PCL.Common.Interfaces;
using QuikGraph;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
    public interface IConnectionViewModel : IGraphXEdge<INetworkNodeViewModel>
    {
        bool Visible { get; }
        string ConnDesc { get; }

        IConnection Model { get; }
    }
}
