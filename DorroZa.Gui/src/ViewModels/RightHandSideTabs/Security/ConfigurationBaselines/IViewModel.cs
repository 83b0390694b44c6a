using System.Collections.ObjectModel;
using System.Windows.Input;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.ConfigurationBaselines
{
    /// <summary>
    /// Provides ability to add devices of any vendor from the DNM.
    /// Also provides ability to remove devices.
    /// </summary>
    public interface IViewModel
    {
        ObservableCollection<IDeviceBaseline> DeviceBaselines { get; }
        ObservableCollection<IDeviceBaseline> SelectedDeviceBaselines { get; }
        ICommand Add { get; }
        ICommand Clear { get; }
        ICommand Apply { get; }
        ICommand ClearSelected { get; }
    }
}
