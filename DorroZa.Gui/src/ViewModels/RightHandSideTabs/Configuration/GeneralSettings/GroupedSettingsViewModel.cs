/*
 * Presents one named group of settings. The name and description are read from the group
 * definition. The settings become view models once, at construction, through
 * Utils.ConstructViewModels, which is given both the enum and the generic setting factories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.Common.GeneralSettings;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings
{
	public class GroupedSettingsViewModel : WeViewModelBase, IGroupedSettingsViewModel
	{
		public GroupedSettingsViewModel(ISettingsGroupDefinition settingsGroupDefinition, IEnumSettingViewModelFactory enumSettingViewModelFactory, ISettingViewModelFactory settingViewModelFactory)
		{
			if(settingsGroupDefinition == null)
				throw new ArgumentNullException("settingsGroupDefinition");
			if (enumSettingViewModelFactory == null)
				throw new ArgumentNullException("enumSettingViewModelFactory");
			if (settingViewModelFactory == null)
				throw new ArgumentNullException("settingViewModelFactory");

			m_settingsGroupDefinition = settingsGroupDefinition;
			// ToList builds the view models once, so Settings returns these same instances on
			// every read and does not enumerate the definitions again.
			m_settings = Utils.ConstructViewModels(settingsGroupDefinition.Settings, enumSettingViewModelFactory, settingViewModelFactory).ToList();
		}

		public string Name => m_settingsGroupDefinition.Name;

		public string Description => m_settingsGroupDefinition.Description;

		public IEnumerable<ISettingViewModel> Settings => m_settings;

		private readonly ISettingsGroupDefinition			m_settingsGroupDefinition;
		private readonly IList<ISettingViewModel>			m_settings;
	}
}
