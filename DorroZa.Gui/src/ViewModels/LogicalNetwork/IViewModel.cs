/*
 * Logical network view: the graph, logic core and layer explorer. ShowLayer switches the displayed
 * layer, and CurrentLayerChanged passes two layer views. Commands group the selection into a
 * layer, expand a layer and follow breadcrumbs, and BreadCrumbs and Title describe the current
 * position.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using DorroZa.Gui.Controls;
using DorroZa.Models.LogicalNetwork;

namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
    public interface IViewModel
    {
        IGraph Graph { get; }
        ILogicCore TheCore { get; }
        global::DorroZa.Gui.ViewModels.LogicalNetwork.Explorer.IViewModel Explorer { get; }

        void ShowLayer(IAbstractLayer layer);
        ILayerViewModel CurrentLayer { get; }
        event Action<ILayerViewModel, ILayerViewModel> CurrentLayerChanged;

        ICommand MakeLayerOfSelected { get; }
        ICommand ExpandSelectedLayer { get; }
        ICommand BreadCrumbSelected { get; }

        string Title { get; }
        ObservableCollection<BreadCrumb> BreadCrumbs { get; }
    }
}
