/*
 * Holds the CLI script, the devices and a selected subset, the busy state and an ordering option,
 * with commands to add selected devices, remove all devices and run.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Cli
{
    public interface IViewModel
    {
        string Script { get; set; }
        ObservableCollection<IDeviceViewModel> Devices { get; }
        ObservableCollection<IDeviceViewModel> SelectedDevices { get; set; }
        bool HasDevices { get; }
        bool IsBusy { get; }
        bool ExecuteInTopologyOrder { get; set; }

        ICommand AddSelected { get; }
        ICommand RemoveAll { get; }
        ICommand Run { get; }
    }
}
