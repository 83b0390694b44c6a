/*
 * Creates a SettingsEditorScope for a given schema and supplies the category and grouped-settings
 * factories this factory was constructed with. Both factories are checked for null here. The
 * schema is checked by the SettingsEditorScope constructor, so Create with a null schema throws
 * ArgumentNullException from there.
 */
using System;
using DorroZa.Common.GeneralSettings;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings
{
	public class SettingsEditorScopeFactory : ISettingsEditorScopeFactory
	{
		private readonly ICategoryViewModelFactory m_categoryViewModelFactory;
		private readonly IGroupedSettingsViewModelFactory m_groupedSettingsViewModelFactory;

		public SettingsEditorScopeFactory(ICategoryViewModelFactory categoryViewModelFactory, IGroupedSettingsViewModelFactory groupedSettingsViewModelFactory)
		{
			if (categoryViewModelFactory == null) throw new ArgumentNullException("categoryViewModelFactory");
			if (groupedSettingsViewModelFactory == null) throw new ArgumentNullException("groupedSettingsViewModelFactory");

			m_categoryViewModelFactory = categoryViewModelFactory;
			m_groupedSettingsViewModelFactory = groupedSettingsViewModelFactory;
		}

		public ISettingsEditorScope Create(ISchema schema)
		{
			return new SettingsEditorScope(schema, m_categoryViewModelFactory, m_groupedSettingsViewModelFactory);
		}
	}
}
