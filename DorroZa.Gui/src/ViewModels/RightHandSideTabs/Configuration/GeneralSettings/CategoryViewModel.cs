/*
 * Holds one settings category for display: the category value, its header text and a list of
 * grouped-settings view models. A factory builds it. The constructor rejects a null header or
 * group sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Category = DorroZa.Common.GeneralSettings.Category;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings
{
	public class CategoryViewModel : WeViewModelBase, ICategoryViewModel
	{
		public CategoryViewModel(Category category, string header, IEnumerable<IGroupedSettingsViewModel> groupedSettings)
		{
			if(header == null)
				throw new ArgumentNullException("header");
			if(groupedSettings == null)
				throw new ArgumentNullException("groupedSettings");

			Category		= category;
			Header			= header;
			// ToList copies the groups once at construction, so any lazy query passed in is
			// evaluated here, and later changes to the source sequence do not show in
			// GroupedSettings.
			GroupedSettings	= groupedSettings.ToList();
		}

		public string Header { get; }

		public IList<IGroupedSettingsViewModel> GroupedSettings { get; }

		public Category Category { get; }
	}

	public class CategoryViewModelFactory : ICategoryViewModelFactory
	{
		/// <summary>
		/// Create a ICategoryViewModel
		/// </summary>
		/// <param name="category">Category enum object</param>
		/// <param name="header">The header label of this category</param>
		/// <param name="groupedSettings">The enumerable of IGroupedSettingsViewModel</param>
		public ICategoryViewModel Create(Category category, string header, IEnumerable<IGroupedSettingsViewModel> groupedSettings)
		{
			return new CategoryViewModel(category, header, groupedSettings);
		}
	}
}
