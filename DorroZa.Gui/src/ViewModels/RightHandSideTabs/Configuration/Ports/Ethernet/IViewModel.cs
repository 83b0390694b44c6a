/*
 * Holds the Ethernet tab's device list and selection, both settable, with busy state, move-up,
 * move-down and remove commands, and an AddCompleted event.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Ethernet
{
    public interface IViewModel
    {
        bool IsBusy { get; }

        ObservableCollection<IDeviceViewModel> Nodes { get; set; }

        ObservableCollection<IDeviceViewModel> SelectedItems { get; set; }

        ICommand MoveUp { get; }
        ICommand MoveDown { get; }
        ICommand Remove { get; }

        event EventHandler<EventArgs> AddCompleted;
    }
}
