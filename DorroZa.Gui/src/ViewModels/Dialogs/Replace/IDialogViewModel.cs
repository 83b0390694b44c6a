/*
 * Device replacement dialog: the original and new nodes with their IDs, and whether configurations
 * exist, as a bool and as WPF Visibility values. It also has a firmware-mismatch flag with its
 * warning text and Apply.
 */
using System.Windows;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Dialogs.Replace
{
    public interface IDialogViewModel : IDialogViewModelBase
    {
        IVendorDeviceNode OriginalNode { get; }
        string OriginalNodeId { get; }
        Visibility ConfigurationMissingVisibility { get; }
        bool HasConfigurations { get; }
        Visibility ActionListVisibility { get; }
        IVendorDeviceNode NewNode { get; }
        string NewNodeId { get; }
        ICommand Apply { get; }
        bool FwMismatch { get; }
        string FwMismatchWarning { get; }
    }
}
