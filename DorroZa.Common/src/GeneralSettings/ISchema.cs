/*
 * Exposes settings group definitions, each paired with the Category it falls under.
 */
using System.Collections.Generic;

namespace DorroZa.Common.GeneralSettings
{
	public interface ISchema
	{
		IEnumerable<KeyValuePair<Category, IEnumerable<ISettingsGroupDefinition>>> CategorizedGroupedSettings { get; }
	}
}
