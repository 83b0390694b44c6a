/*
 * A setting definition carries metadata and a default value, and parses input into a ParseResult.
 * An enum setting definition also lists EnumeratedValue entries.
 */
using System;
using System.Collections.Generic;

namespace DorroZa.Common.GeneralSettings
{
	public interface IEnumSettingDefinition : ISettingDefinition
	{
		IEnumerable<EnumeratedValue> Values { get; }
	}

	public interface ISettingDefinition
	{
		string Id { get; }
		string Name { get; }
		string Description { get; }
		Type Type { get; }
		object DefaultValue { get; }
		ParseResult ParseValue(object value);
		bool RouterSwitchesOnly { get; }
	}
}
