/*
 * Declares the SHDSL tab's view model: the device list, commands to add, remove, clear and apply,
 * and IsBusy reporting ongoing work.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl
{
    public interface IViewModel
    {
        bool IsBusy { get; }

		ObservableCollection<IDeviceViewModel> Devices { get; }

        ICommand Remove { get; }
        ICommand AddSelected { get; }
        ICommand RemoveAll { get; }
        ICommand Apply { get; }
    }
}
