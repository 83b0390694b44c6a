/*
 * Creates advanced settings pages; Create takes no arguments.
 */
namespace DorroZa.Gui.ViewModels.Dialogs.ApplicationSettings
{
    public interface IAdvancedSettingsViewModelFactory
    {
        IAdvancedSettingsViewModel Create();
    }
}
