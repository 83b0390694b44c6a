/*
 * Declares the RSTP tab's view model: the devices added to the tab, those currently selected, a
 * settable busy flag and a command to remove devices. Adding goes through a method pair and a
 * completion event rather than a command.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Rstp
{
    public interface IViewModel
    {
        bool IsBusy { get; set; }
        bool HasAddedDevices { get; }

        ObservableCollection<IDeviceViewModel> Devices { get; }
        ObservableCollection<IDeviceViewModel> SelectedDevices { get; }

        /// <summary>
        /// Callers should check CanAddSelectedTaldeVikNodesToSelection first; AddCompleted is raised
        /// when the add finishes.
        /// </summary>
        void AddSelectedTaldeVikNodesToSelection();
        bool CanAddSelectedTaldeVikNodesToSelection();

        ICommand Remove { get; }

        event EventHandler<EventArgs> AddCompleted;
    }
}
