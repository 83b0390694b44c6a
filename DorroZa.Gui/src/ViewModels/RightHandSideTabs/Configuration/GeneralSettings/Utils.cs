/*
 * Helpers that turn settings definitions into view models. One overload uses the enum factory for
 * definitions that implement IEnumSettingDefinition and the plain factory for all others. The
 * other builds one category view model per schema category, with a header text and its groups
 * mapped through the grouped-settings factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.Common.GeneralSettings;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings
{
	public static class Utils
	{
		/// <summary>
		/// This is a lazy iterator: nothing is created until it is enumerated, and each enumeration
		/// calls the factories again, yielding new view models in definition order.
		/// </summary>
		public static IEnumerable<ISettingViewModel> ConstructViewModels(IEnumerable<ISettingDefinition> settingDefinitions, IEnumSettingViewModelFactory enumSettingViewModelFactory, ISettingViewModelFactory settingViewModelFactory)
		{
			foreach (var settingDefinition in settingDefinitions)
			{
				if (settingDefinition is IEnumSettingDefinition)
				{
					yield return enumSettingViewModelFactory.Create((IEnumSettingDefinition)settingDefinition);
				}
				else
				{
					yield return settingViewModelFactory.Create(settingDefinition);
				}
			}
		}

		public static IList<ICategoryViewModel> ConstructViewModels(ISchema schema, ICategoryViewModelFactory categoryViewModelFactory, IGroupedSettingsViewModelFactory groupedSettingsViewModelFactory)
		{
			// ToList materializes only the outer category list. The group sequence handed to each
			// category factory is deferred, so group view models are created whenever that
			// sequence is enumerated.
			return schema
				.CategorizedGroupedSettings
				.Select(kv => new
				{
					kv,
					category = kv.Key
				})
				.Select(a => new
				{
					a,
					groupSettingDefinitions = a.kv.Value
				})
				.Select(a => categoryViewModelFactory.Create(a.a.category, HeaderForCategory(a.a.category),
					a.groupSettingDefinitions.Select(groupedSettingsViewModelFactory.Create)))
				.ToList();
		}

		private static string HeaderForCategory(Category category)
		{
			switch (category)
			{
				case Category.Logging:
					return "Logging";
				case Category.Network:
					return "Network";
				case Category.Time:
					return "Time/date";
				case Category.Alarm:
					return "Alarm";
				case Category.Other:
					return "Other";

				// A category outside the five listed makes the whole schema construction throw.
				default:
					throw new ArgumentException("Unknown category", "category");
			}
		}
	}
}
