/*
 * Supplies an observable list of icon kinds for a node; NodeIconType defines the two kinds.
 */
using System.Collections.ObjectModel;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
    public enum NodeIconType
    {
        HiddenNeighbours,
        NewlyDetected,
    }

    public interface INodeIconListSource
    {
        ObservableCollection<NodeIconType> Icons { get; }
    }
}
