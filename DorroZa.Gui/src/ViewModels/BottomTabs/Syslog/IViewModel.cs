/*
 * Backs the syslog tab. It holds the observable list of devices seen, the selected device with a
 * change event and a flag, a flag for whether any message has arrived, and an export command for
 * the selection.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using DorroZa.Gui.ViewModels.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.BottomTabs.Syslog
{
    public interface IViewModel
    {
        ObservableCollection<IDeviceViewModel> SeenDevices { get; }

        IDeviceViewModel SelectedDevice { get; set; }

        event Action<IDeviceViewModel> SelectedDeviceChanged;

        bool IsDeviceSelected { get; }

        bool HasSeenAnyMessage { get; }

        ICommand ExportSelected { get; }
    }
}
