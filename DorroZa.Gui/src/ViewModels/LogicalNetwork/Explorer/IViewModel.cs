/*
 * Layer explorer over a settable root layer. Roots holds the tree items. SelectedLayerChanged
 * passes the view model and two layers.
 */
using System;
using System.Collections.ObjectModel;
using DorroZa.Models.LogicalNetwork;

namespace DorroZa.Gui.ViewModels.LogicalNetwork.Explorer
{
    public interface IViewModel
    {
        IRootLayer Model { get; set; }
        IAbstractLayer SelectedLayer { get; set; }
        event Action<IViewModel, IAbstractLayer, IAbstractLayer> SelectedLayerChanged;
        ObservableCollection<ITreeItemViewModel> Roots { get; }
    }
}
