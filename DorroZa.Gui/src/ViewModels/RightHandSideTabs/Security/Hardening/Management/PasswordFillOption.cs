/*
 * Describes the two choices for a password field, each a display text paired with a Code.
 */
using System.Collections.Generic;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.Management
{
    public class PasswordFillOption
    {
        public string Description { get; }

        public Code Value { get; }

        public PasswordFillOption(string description, Code value)
        {
            this.Description = description;
            this.Value = value;
        }

        /// <summary>
        /// Each enumeration yields new instances, so options are matched by value and not by
        /// reference.
        /// </summary>
        public static IEnumerable<PasswordFillOption> Values
        {
            get
            {
                yield return new PasswordFillOption("Change", Code.DoChange);
                yield return new PasswordFillOption("Keep", Code.DoNotChange);
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact same type is required, so an instance of a derived type never equals a
            // base one.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((PasswordFillOption)obj);
        }

        /// <summary>
        /// Only the Code is compared; the description plays no part.
        /// </summary>
        protected bool Equals(PasswordFillOption other)
        {
            return Value == other.Value;
        }

        public override int GetHashCode()
        {
            // The Code's number serves as the hash, 0 for DoChange and 1 for DoNotChange, which
            // agrees with the value-based equality above.
            return (int)Value;
        }

        public enum Code
        {
            DoChange,
            DoNotChange
        }
    }
}
