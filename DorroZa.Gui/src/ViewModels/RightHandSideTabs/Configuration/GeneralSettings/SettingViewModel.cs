/*
 * Holds the editable state of one setting: the raw value the user entered, the result of parsing
 * it through the setting definition, and a flag saying whether the setting should be applied. The
 * setter replaces the raw value and the parse result together, so ValidationMessage and
 * ParsedValue match the current raw value. Each change raises notifications for every property
 * that depends on it. Reset goes back to the definition's default with the flag cleared.
 */
using System;
using DorroZa.Common.GeneralSettings;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings
{
	public class SettingViewModel : WeViewModelBase, ISettingViewModel
	{
		private readonly ISettingDefinition m_settingDefinition;
		private object m_rawValue;
		private ParseResult m_lastParseResult;
		private bool m_isSet;

		public SettingViewModel(ISettingDefinition settingDefinition)
		{
			if (settingDefinition == null) throw new ArgumentNullException("settingDefinition");

			m_settingDefinition = settingDefinition;
			m_rawValue = m_settingDefinition.DefaultValue;
			// Parsing the default up front lets ParsedValue and ValidationMessage be read before
			// any edit.
			m_lastParseResult = m_settingDefinition.ParseValue(m_rawValue);
		}

		public string Id => m_settingDefinition.Id;

		public string Name => m_settingDefinition.Name;

		public string Description => m_settingDefinition.Description;

		public Type Type => m_settingDefinition.Type;

		public bool RouterSwitchesOnly => m_settingDefinition.RouterSwitchesOnly;

		public bool IsSet
		{
			get
			{
				return m_isSet;
			}
			set
			{
				if (m_isSet != value)
				{
					m_isSet = value;
					RaisePropertyChanged("IsValid");
					RaisePropertyChanged("IsSet");
					Value = m_rawValue;
				}
			}
		}

		public object Value
		{
			get
			{
				return m_rawValue;
			}
			set
			{
				if (Equals(m_rawValue, value))
				{
					return;
				}

				m_lastParseResult = m_settingDefinition.ParseValue(value);
				m_rawValue = value;

				RaisePropertyChanged("ParsedValue");
				RaisePropertyChanged("ValidationMessage");
				RaisePropertyChanged("IsValid");
				RaisePropertyChanged("Value");
			}
		}

		public object ParsedValue
		{
			get
			{
				// This guard looks only at the parse result, not at IsSet, so an unset setting
				// with an unparsable value still throws here.
				if (!m_lastParseResult.ParseSuccessful) throw new InvalidOperationException("IsValid must be true before getting this property");
				return m_lastParseResult.ParsedValue;
			}
		}
		
		public string ValidationMessage => m_lastParseResult.ErrorMessage;

		/// <summary>
		/// A setting that is not set counts as valid whatever its raw value parses to, so a bad
		/// entry only blocks use once IsSet is true.
		/// </summary>
		public bool IsValid => (m_isSet == false) || (m_lastParseResult.ParseSuccessful);

		public void Reset()
		{
			m_rawValue = m_settingDefinition.DefaultValue;
			m_lastParseResult = m_settingDefinition.ParseValue(m_rawValue);
			m_isSet = false;
			RaiseAllPropertiesChanged();
		}
	}
}
