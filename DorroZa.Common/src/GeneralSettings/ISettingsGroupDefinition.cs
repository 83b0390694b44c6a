/*
 * Describes a group of setting definitions that has an Id, a name and a description.
 */
using System.Collections.Generic;

namespace DorroZa.Common.GeneralSettings
{
	public interface ISettingsGroupDefinition
	{
		string Id { get; }
		string Name { get; }
		string Description { get; }
		IEnumerable<ISettingDefinition> Settings { get; }
	}
}
