/*
 * Explorer tree node over one logical layer: a label, child nodes, and a selection flag that
 * raises IsSelectedChanged with the item and new value.
 */
using System;
using System.Collections.ObjectModel;
using DorroZa.Models.LogicalNetwork;

namespace DorroZa.Gui.ViewModels.LogicalNetwork.Explorer
{
    public interface ITreeItemViewModel
    {
        IAbstractLayer Model { get; }
        string Label { get; }
        ObservableCollection<ITreeItemViewModel> Children { get; }
        bool IsSelected { get; set; }
        event Action<ITreeItemViewModel, bool> IsSelectedChanged;
    }
}
