/*
 * Declares the firmware upgrade tab's view model: a sortable device list, the firmware files to
 * pick from, Secondary, Parallel and Upload flags, and a server address. It also covers an
 * optional configuration backup before upgrading and commands to refresh the file list, start or
 * abort an upgrade, and add or clear devices.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

using DorroZa.Gui.ViewModels.Common;
using DorroZa.Services;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.FirmwareUpgrade
{
    public interface IViewModel
    {
        ISortableDeviceListViewModel ListVM { get; }

        ObservableCollection<FirmwareFile> AvailableFirmwares { get; set; }

        FirmwareFile SelectedFirmware { get; set; }

        bool Secondary { get; set; }
        bool Parallel { get; set; }
        bool Upload { get; set; }
        string ServerIP { get; set; }
        bool BackupConfigBeforeUpgrade { get; set; }

        ICommand RefreshAvailableFirmwares { get; }
        ICommand UpdateFirmware { get; }
        ICommand AbortUpdate { get; }
        bool IsUpgradeInProgress { get; }
        ICommand AddSelected { get; }
        ICommand RemoveAll { get; }

        ObservableCollection<string> LocalAddresses { get; }
    }
}
