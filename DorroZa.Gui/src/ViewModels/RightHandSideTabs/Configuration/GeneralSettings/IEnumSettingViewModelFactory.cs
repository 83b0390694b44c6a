/*
 * Creates an enumerated setting view model from its definition.
 */
using DorroZa.Common.GeneralSettings;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings
{
    public interface IEnumSettingViewModelFactory
    {
        IEnumSettingViewModel Create(IEnumSettingDefinition enumSettingDefinition);
    }
}
