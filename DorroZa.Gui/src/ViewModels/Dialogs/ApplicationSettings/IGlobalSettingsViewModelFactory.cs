/*
 * Creates global settings pages; Create takes no arguments.
 */
namespace DorroZa.Gui.ViewModels.Dialogs.ApplicationSettings
{
    public interface IGlobalSettingsViewModelFactory
    {
        IGlobalSettingsViewModel Create();
    }
}
