/*
 * Builds the import dialog for one network.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Dialogs.DeviceImport
{
    public interface IDialogViewModelFactory
    {
        IDialogViewModel Create(INetwork network);
    }
}
