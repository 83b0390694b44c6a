/*
 * Holds the state of one settings editing session: the device view models chosen as targets, and
 * the category view models built once from the schema in the constructor. Devices starts empty and
 * is observable, so bound views follow additions and removals. Categories cannot be replaced after
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DorroZa.Common.GeneralSettings;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings
{
	public class SettingsEditorScope : WeViewModelBase, ISettingsEditorScope
	{
		public SettingsEditorScope(ISchema schema, ICategoryViewModelFactory categoryViewModelFactory, IGroupedSettingsViewModelFactory groupedSettingsViewModelFactory)
		{
			if (schema == null) throw new ArgumentNullException("schema");
			if (categoryViewModelFactory == null) throw new ArgumentNullException("categoryViewModelFactory");
			if (groupedSettingsViewModelFactory == null) throw new ArgumentNullException("groupedSettingsViewModelFactory");

			Categories = Utils.ConstructViewModels(schema, categoryViewModelFactory, groupedSettingsViewModelFactory);
		}

		public ObservableCollection<IDeviceViewModel> Devices { get; } = new ObservableCollection<IDeviceViewModel>();
		public IList<ICategoryViewModel> Categories { get; }
	}
}
