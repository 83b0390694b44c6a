/*
 * Lists the devices and a selected subset for password changes, with add, remove-all, apply and
 * per-device remove commands. FillPassword, its strength and the Fill command form a separate path
 * around one password value.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using DorroZa.Services;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Password
{
    public interface IViewModel
    {
        ObservableCollection<IDevice> Devices { get; }
        ObservableCollection<IDevice> SelectedDevices { get; }
        bool IsBusy { get; }

        ICommand AddSelected { get; }
        ICommand RemoveAll { get; }

        ICommand Apply { get; }
        ICommand RemoveDevice { get; }

        string FillPassword { get; set; }
        PasswordStrength FillPasswordStrength { get; }
        ICommand Fill { get; }
    }
}
