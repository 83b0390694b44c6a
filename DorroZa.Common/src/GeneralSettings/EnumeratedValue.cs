/*
 * Holds one allowed choice of an enumerated setting: a display name, a description and the stored
 * value, all required and fixed after construction.
 */
using System;

namespace DorroZa.Common.GeneralSettings
{
    public class EnumeratedValue
    {
        public EnumeratedValue(string name, string description, object value)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (description == null)
                throw new ArgumentNullException("description");

            // Because Value can never be null, a null choice can only come from a null entry in a
            // definition's list.
            if (value == null)
                throw new ArgumentNullException("value");

            Name = name;
            Description = description;
            Value = value;
        }

        public string Name { get; private set; }
        public string Description { get; private set; }
        public object Value { get; private set; }
    }
}
