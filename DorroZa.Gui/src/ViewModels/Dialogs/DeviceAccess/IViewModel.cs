/*
 * Credential editor over a list of device rows, with a settable multi-selection. It holds
 * dialog-level community and password values, plus Fill, Apply and Remove commands.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace DorroZa.Gui.ViewModels.Dialogs.DeviceAccess
{
    public interface IViewModel
    {
        ObservableCollection<IDeviceViewModel> Nodes { get; }
        ObservableCollection<IDeviceViewModel> SelectedItems { set; get; }
        string SnmpReadCommunity { set; get; }
        string AdminPassword { set; get; }

        ICommand Fill { get; }
        ICommand Apply { get; }
        ICommand Remove { get; }
    }
}
