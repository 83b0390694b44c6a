/*
 * Builds the password dialog for one project.
 */
using DorroZa.Models;

namespace DorroZa.Gui.ViewModels.Dialogs.PasswordConfig
{
    public interface IDialogViewModelFactory
    {
        IDialogViewModel Create(IProject project);
    }
}
