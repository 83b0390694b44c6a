/*
 * Application settings dialog made of three pages, with a single dialog-level Apply command; the
 * default project page reuses the ProjectSettings IViewModel contract.
 */
using System.Windows.Input;
using DorroZa.Gui.ViewModels.Dialogs.ProjectSettings;

namespace DorroZa.Gui.ViewModels.Dialogs.ApplicationSettings
{
    public interface IDialogViewModel : IDialogViewModelBase
    {
        ICommand Apply { get; }
        IViewModel DefaultProjectViewModel { get; }
        IGlobalSettingsViewModel GlobalSettingsViewModel { get; }
        IAdvancedSettingsViewModel AdvancedSettingsViewModel { get; }
    }
}
