/*
 * Pairs a display description with a Code value and offers the two choices, Disable and Keep
 * enabled, for a selection list. Equality and hashing use only Value, so a newly built option
 * matches one from Values with the same code.
 */
using System.Collections.Generic;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.Management
{
    public class ProtocolFillOption
    {
        public string Description { get; }

        public Code Value { get; }

        public ProtocolFillOption(string description, Code value)
        {
            this.Description = description;
            this.Value = value;
        }

        /// <summary>
        /// Each enumeration yields fresh instances, so finding the selected item relies on the
        /// value-based Equals rather than on reference identity.
        /// </summary>
        public static IEnumerable<ProtocolFillOption> Values
        {
            get
            {
                yield return new ProtocolFillOption("Disable", Code.Disable);
                yield return new ProtocolFillOption("Keep enabled", Code.KeepEnabled);
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requiring the exact runtime type keeps a subclass instance from equaling a base
            // instance.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ProtocolFillOption)obj);
        }

        protected bool Equals(ProtocolFillOption other)
        {
            return Value == other.Value;
        }

        public override int GetHashCode()
        {
            return (int)Value;
        }

        public enum Code
        {
            Disable,
            KeepEnabled
        }
    }
}
