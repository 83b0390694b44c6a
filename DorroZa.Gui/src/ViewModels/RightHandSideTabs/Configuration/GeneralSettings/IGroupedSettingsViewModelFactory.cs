/*
 * Builds a grouped settings view model from one group definition.
 */
using DorroZa.Common.GeneralSettings;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings
{
    public interface IGroupedSettingsViewModelFactory
    {
        IGroupedSettingsViewModel Create(ISettingsGroupDefinition settingsGroupDefinition);
    }
}
