/*
 * Describes one setting as an immutable record: its id, display name and description, value type,
 * default value, and a flag set only at construction. Values are checked through a parse delegate
 * the caller supplies, and ParseValue forwards each value to it. The class adds no logic of its
 * own beyond the null checks.
 */
using System;

namespace DorroZa.Common.GeneralSettings
{
    public class SettingDefinition : ISettingDefinition
    {
        readonly Func<object, ParseResult> m_parseRoutine;

        public SettingDefinition(string id,
                                 string name,
                                 string description,
                                 Type type,
                                 object defaultValue,
                                 Func<object, ParseResult> parseRoutine,
                                 bool routerSwitchesOnly = false)
        {
            // Id, name, description, type and parseRoutine are required and throw
            // ArgumentNullException when null; defaultValue may be null, and routerSwitchesOnly is
            // false unless passed.
            if (id == null)
                throw new ArgumentNullException("id");
            if (name == null)
                throw new ArgumentNullException("name");
            if (description == null)
                throw new ArgumentNullException("description");
            if (type == null)
                throw new ArgumentNullException("type");
            if (parseRoutine == null)
                throw new ArgumentNullException("parseRoutine");

            Id = id;
            Name = name;
            Description = description;
            Type = type;
            DefaultValue = defaultValue;
            m_parseRoutine = parseRoutine;
            RouterSwitchesOnly = routerSwitchesOnly;
        }

        public string Id { get; }

        public string Name { get; }

        public string Description { get; }

        public Type Type { get; }

        public object DefaultValue { get; }

        public bool RouterSwitchesOnly { get; }

        public ParseResult ParseValue(object value)
        {
            // No extra checks or caching: the raw value goes to the delegate and its ParseResult
            // is returned unchanged, so any exception it throws reaches the caller.
            return m_parseRoutine.Invoke(value);
        }
    }
}
