/*
 * Creates a plain SettingViewModel for a definition, and that constructor throws on null.
 */
using DorroZa.Common.GeneralSettings;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings
{
	public class SettingViewModelFactory : ISettingViewModelFactory
	{
		public ISettingViewModel Create(ISettingDefinition settingDefinition)
		{
			return new SettingViewModel(settingDefinition);
		}
	}
}
