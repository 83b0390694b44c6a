/*
 * Describes a setting whose value must be one of a fixed list of EnumeratedValue entries and
 * checks candidate values against that list. The constructor copies the entries, so later changes
 * to the caller's sequence do not affect validation. ParseValue applies a null rule, then a type
 * test, then an equality match, in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroZa.Common.GeneralSettings
{
    public class EnumSettingDefinition : IEnumSettingDefinition
    {
        readonly IList<EnumeratedValue> m_values;

        /// <summary>
        /// The identifying text, the type and the list are required. defaultValue may be null and
        /// is not checked against the list.
        /// </summary>
        public EnumSettingDefinition(string id, string name, string description, Type type, IEnumerable<EnumeratedValue> values, object defaultValue, bool routerSwitchesOnly = false)
        {
            if (id == null)
                throw new ArgumentNullException("id");

            if (name == null)
                throw new ArgumentNullException("name");

            if (description == null)
                throw new ArgumentNullException("description");

            if (type == null)
                throw new ArgumentNullException("type");

            if (values == null)
                throw new ArgumentNullException("values");

            Id = id;
            Name = name;
            Description = description;
            Type = type;
            m_values = values.ToList();
            DefaultValue = defaultValue;
            RouterSwitchesOnly = routerSwitchesOnly;
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public Type Type { get; private set; }
        public object DefaultValue { get; private set; }

        public ParseResult ParseValue(object value)
        {
            if (value == null)
            {
                // Null is accepted only when the list holds a null entry. With an empty list All
                // returns true, so null fails.
                if (m_values.All(v => v != null))
                {
                    return ParseResult.Fail("Value may not be null, as the definition is a non nullable value type.");
                }

                return ParseResult.Ok(null);
            }
            if (!Type.IsInstanceOfType(value))
            {
                return ParseResult.Fail("Value has an invalid data type.");
            }
            // Matching uses the stored value's Equals. For Type int with entries 1 and 2, a boxed
            // 2 matches and 3 gives "Value is not accepted"; the string "2" has already failed the
            // type test.
            if (!m_values.Any(v => v != null && v.Value.Equals(value)))
            {
                return ParseResult.Fail("Value is not accepted.");
            }

            return ParseResult.Ok(value);
        }

        /// <summary>
        /// Hands out the internal list itself, typed as IEnumerable.
        /// </summary>
        public IEnumerable<EnumeratedValue> Values { get { return m_values; } }
        public bool RouterSwitchesOnly { get; private set; }
    }
}
