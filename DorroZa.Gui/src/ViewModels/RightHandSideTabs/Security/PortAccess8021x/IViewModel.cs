/*
 * Declares the 802.1X tab's view model: the device list, a RADIUS settings template with commands
 * to reset it or fill from it, and add, clear, apply and remove commands.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.PortAccess8021x
{
    public interface IViewModel
    {
        ObservableCollection<IDevice> Devices { get; }

        ICommand ResetRadiusSettingsTemplate { get; }
        ICommand FillRadiusSettingsFromTemplate { get; }

        ICommand Add { get; }
        ICommand Clear { get; }
        ICommand Apply { get; }
        ICommand Remove { get; }
        bool IsBusy { get; set; }
        IRadiusSettings RadiusSettingsTemplate { get; set; }
    }
}
