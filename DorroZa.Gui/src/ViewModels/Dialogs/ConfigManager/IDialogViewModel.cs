/*
 * Configuration manager over one network. Stored config files and devices are observable
 * collections, with a multi-selection, the file being operated on and a selected device index.
 * Commands edit, export, move (with cancel), compare, import and delete files, and IsIdle reports
 * the busy state.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace DorroZa.Gui.ViewModels.Dialogs.ConfigManager
{
    public interface IDialogViewModel : IDialogViewModelBase
    {
        ObservableCollection<IConfigurationFile> ConfigFiles { get; }
        ObservableCollection<IDevice> DeviceList { get; }
        ObservableCollection<IConfigurationFile> SelectedItems { get; set; }
        IConfigurationFile OperateOn { get; }
        ICommand DeleteConfig { get; }
        ICommand EditConfig { get; }
        ICommand ExportConfig { get; }
        bool IsIdle { get; }
        ICommand MoveConfig { get; }
        int SelectedDeviceListIndex { get; set; }
        ICommand CancelMove { get; }
        ICommand Compare { get; }
        ICommand Delete { get; }
        ICommand Import { get; }
    }
}
