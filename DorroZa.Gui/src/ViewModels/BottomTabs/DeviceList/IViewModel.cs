/*
 * Backs the device list tab. It holds observable device rows and the available firmware files,
 * plus commands for user-defined actions, tech support actions and exporting the list.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using DorroZa.Services;

namespace DorroZa.Gui.ViewModels.BottomTabs.DeviceList
{
    public interface IViewModel
    {
        ObservableCollection<IDeviceViewModel> Nodes { get; }

        ObservableCollection<FirmwareFile> AvailableFirmwares { get; }

        ICommand ExecuteUserDefinedCommand { get; }

        ICommand ExportNetworkList { get; }

        ICommand ExecuteTechSupportCommand { get; }
    }
}
