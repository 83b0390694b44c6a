/*
 * Dialog for copying a stored configuration down from a source device to a target. Each side lists
 * its backups as observable collections, and the user picks SelectedConfiguration.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Dialogs.ConfigCopy
{
    public interface IDialogViewModel : IDialogViewModelBase
    {
        IVendorDeviceNode SourceDevice { get; }
        IVendorDeviceNode TargetDevice { get; }
        string SourceDeviceId { get; }
        string TargetDeviceId { get; }
        ObservableCollection<ConfigurationInfo> SourceDeviceBackups { get; }
        ObservableCollection<ConfigurationInfo> TargetDeviceBackups { get; }
        ConfigurationInfo SelectedConfiguration { get; set; }
        ICommand CopyDown { get; }

        /// <summary>
        /// Method form of the copy action, offered alongside the CopyDown command.
        /// </summary>
        void CopyDownCommand();
    }
}
