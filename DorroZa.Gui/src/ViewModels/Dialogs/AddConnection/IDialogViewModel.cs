/*
 * Two-sided add-connection dialog: the source and target devices each expose an image, a label, a
 * port list and a settable port selection, and OkCommand confirms the chosen pair.
 */
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;

namespace DorroZa.Gui.ViewModels.Dialogs.AddConnection
{
    public interface IDialogViewModel : IDialogViewModelBase
    {
        ImageSource SourceDeviceImage { get; }
        ImageSource TargetDeviceImage { get; }
        IEnumerable<PortViewModel> SourcePorts { get; }
        IEnumerable<PortViewModel> TargetPorts { get; }
        PortViewModel SelectedSourcePort { get; set; }
        PortViewModel SelectedTargetPort { get; set; }
        string SourceDeviceLabel { get; }
        string TargetDeviceLabel { get; }

        ICommand OkCommand { get; }
    }
}
