/*
 * Extends the generic setting view model with the allowed enumerated values, which are read from
 * the definition on each access. The factory only constructs it.
 */
using System.Collections.Generic;
using DorroZa.Common.GeneralSettings;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings
{
	public class EnumSettingViewModel : SettingViewModel, IEnumSettingViewModel, ISettingViewModel
	{
		public EnumSettingViewModel(IEnumSettingDefinition enumSettingDefinition) : base(enumSettingDefinition)
		{
			// The base constructor receives the same definition; this field keeps the enum-typed
			// reference so Values needs no cast.
			m_enumSettingDefinition = enumSettingDefinition;
		}

		public IEnumerable<EnumeratedValue> Values => m_enumSettingDefinition.Values;

		private readonly IEnumSettingDefinition m_enumSettingDefinition;
	}

	public class EnumSettingViewModelFactory : IEnumSettingViewModelFactory
	{
		/// <summary>
		/// Create a IEnumSettingViewModel
		/// </summary>
		/// <param name="enumSettingDefinition">The enum setting definition instance</param>
		public IEnumSettingViewModel Create(IEnumSettingDefinition enumSettingDefinition)
		{
			return new EnumSettingViewModel(enumSettingDefinition);
		}
	}
}
