/*
 * Disposable view of one logical layer: its nodes and connections, an optional viewport rectangle,
 * and events that pass the layer view and the added or removed item.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using DorroZa.Models.LogicalNetwork;

namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
    public interface ILayerViewModel : IDisposable
    {
        IEnumerable<IConnectionViewModel> Connections { get; }
        IEnumerable<INodeViewModel> Nodes { get; }
        IAbstractLayer Model { get; }
        Rect? ViewPort { get; set; }

        event Action<ILayerViewModel, INodeViewModel> NodeAdded;
        event Action<ILayerViewModel, INodeViewModel> NodeRemoved;
        event Action<ILayerViewModel, IConnectionViewModel> ConnectionAdded;
        event Action<ILayerViewModel, IConnectionViewModel> ConnectionRemoved;
    }
}
