/*
 * Declares the selected device's attachments panel: its attachment list, import, export and remove
 * commands, and whether the device has a chassis id.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

using DorroZa.Gui.ViewModels.Common;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice.DeviceAttachments
{
    public interface IViewModel
    {
        bool SelectedDeviceHasChassisId { get; }
        ObservableCollection<IAttachment> Attachments { get; }

        ICommand Import { get; }
        ICommand Export { get; }
        ICommand RemoveSelected { get; }
    }
}
