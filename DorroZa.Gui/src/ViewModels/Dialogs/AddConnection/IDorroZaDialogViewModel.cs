/*
 * One-device variant of the add-connection dialog: one image, label, port list and settable
 * selection for the device, shown beside a second fixed image, with OkCommand to confirm.
 */
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;

namespace DorroZa.Gui.ViewModels.Dialogs.AddConnection {
    public interface IDorroZaDialogViewModel : IDialogViewModelBase {
        ImageSource DeviceImage { get; }
        ImageSource DorroZaImage { get; }
        IEnumerable<PortViewModel> Ports { get; }
        PortViewModel SelectedPort { get; set; }
        string DeviceLabel { get; }

        ICommand OkCommand { get; }
    }
}
