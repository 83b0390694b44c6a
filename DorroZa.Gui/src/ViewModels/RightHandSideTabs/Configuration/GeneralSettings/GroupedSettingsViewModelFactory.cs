/*
 * Builds a grouped-settings view model for one settings group definition per call. The constructor
 * takes the enum-setting and plain-setting factories once and rejects null for either. Each Create
 * then passes both factories to a new GroupedSettingsViewModel along with the group definition,
 * which is not null-checked here.
 */
using System;
using DorroZa.Common.GeneralSettings;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings
{
	public class GroupedSettingsViewModelFactory : IGroupedSettingsViewModelFactory
	{
		private readonly IEnumSettingViewModelFactory m_enumSettingViewModelFactory;
		private readonly ISettingViewModelFactory m_settingViewModelFactory;

		public GroupedSettingsViewModelFactory(IEnumSettingViewModelFactory enumSettingViewModelFactory, ISettingViewModelFactory settingViewModelFactory)
		{
			if (enumSettingViewModelFactory == null) throw new ArgumentNullException("enumSettingViewModelFactory");
			if (settingViewModelFactory == null) throw new ArgumentNullException("settingViewModelFactory");

			m_enumSettingViewModelFactory = enumSettingViewModelFactory;
			m_settingViewModelFactory = settingViewModelFactory;
		}

		public IGroupedSettingsViewModel Create(ISettingsGroupDefinition settingsGroupDefinition)
		{
			return new GroupedSettingsViewModel(settingsGroupDefinition, m_enumSettingViewModelFactory, m_settingViewModelFactory);
		}
	}
}
