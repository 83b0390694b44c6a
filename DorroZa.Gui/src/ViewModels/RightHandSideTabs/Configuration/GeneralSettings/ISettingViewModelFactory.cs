/*
 * Creates a setting view model from one setting definition.
 */
using DorroZa.Common.GeneralSettings;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings
{
    public interface ISettingViewModelFactory
    {
        ISettingViewModel Create(ISettingDefinition settingDefinition);
    }
}
