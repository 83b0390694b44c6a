/*
 * Builds the device access dialog for one project.
 */
using DorroZa.Models;

namespace DorroZa.Gui.ViewModels.Dialogs.DeviceAccess
{
    public interface IDialogViewModelFactory
    {
        IDialogViewModel Create(IProject project);
    }
}
