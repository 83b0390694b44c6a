/*
 * Builds the project settings dialog for one project.
 */
using DorroZa.Models;

namespace DorroZa.Gui.ViewModels.Dialogs.ProjectSettings
{
    public interface IDialogViewModelFactory
    {
        IDialogViewModel Create(IProject project);
    }
}
