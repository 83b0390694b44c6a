/*
 * Immutable description of a named group of setting definitions. The constructor rejects a null
 * id, name, description or list, and Settings exposes the list as an enumeration.
 */
using System;
using System.Collections.Generic;

namespace DorroZa.Common.GeneralSettings
{
    public class SettingsGroupDefinition : ISettingsGroupDefinition
    {
        readonly IList<ISettingDefinition> m_settings;

        public SettingsGroupDefinition(string id, string name, string description, IList<ISettingDefinition> settings)
        {
            if (id == null)
                throw new ArgumentNullException("id");
            if (name == null)
                throw new ArgumentNullException("name");
            if (description == null)
                throw new ArgumentNullException("description");
            if (settings == null)
                throw new ArgumentNullException("settings");

            Id = id;
            Name = name;
            Description = description;
            // The list is kept by reference, not copied, so later changes the caller makes to it
            // show through Settings.
            m_settings = settings;
        }

        public string Id { get; }

        public string Name { get; }

        public string Description { get; }

        public IEnumerable<ISettingDefinition> Settings => m_settings;
    }
}
