/*
 * Defines the port filter choices, each with a display description and a Code that
 * Device.ApplyFilter compares against a port's connection mode. Equality and hashing use only the
 * code, so options from separate enumerations of Values, which builds new instances each time,
 * compare equal.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter
{
    public class FilterOption
    {
        public FilterOption([NotNull] string description, Code value)
        {
            Description = description;
            Value = value;
        }

        [NotNull]
        public string Description { get; }

        public Code Value { get; }

        /// <summary>
        /// Yields in this order, which differs from the enum order: all, trunk, unused, access.
        /// </summary>
        public static IEnumerable<FilterOption> Values
        {
            get
            {
                yield return new FilterOption("All ports", Code.All);
                yield return new FilterOption("Trunk ports only", Code.TrunkPortsOnly);
                yield return new FilterOption("Unused ports only", Code.UnusedPortsOnly);
                yield return new FilterOption("Access ports only", Code.AccessPorts);
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((FilterOption) obj);
        }

        protected bool Equals(FilterOption other)
        {
            return Value == other.Value;
        }

        public override int GetHashCode()
        {
            // The enum's integer value; e.g. AccessPorts hashes to 3.
            return (int) Value;
        }

        public enum Code
        {
            All,
            TrunkPortsOnly,
            UnusedPortsOnly,
            AccessPorts
        }
    }
}
