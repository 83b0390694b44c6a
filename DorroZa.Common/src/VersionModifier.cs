/*
 * Represents a pre-release suffix, a kind (alpha, beta or rc) plus a step number, with value
 * equality, hashing and ordering. Ordering compares the kind by its enum position first and then
 * the step.
 */
using System;

namespace DorroZa.Common
{
    public class VersionModifier : IEquatable<VersionModifier>, IComparable<VersionModifier>, IComparable
    {
        /// <summary>
        /// Declaration order sets the sort order used by CompareTo, since the members take the
        /// values 0, 1 and 2.
        /// </summary>
        public enum TypeCode
        {
            Alpha,
            Beta,
            Rc
        }

        public VersionModifier(TypeCode type, int step)
        {
            Type = type;
            Step = step;
        }

        public TypeCode Type { get; }
        public int Step { get; }

        public override string ToString()
        {
            // Lowercases the enum name and appends the step, for example Beta with step 2 gives
            // "beta2".
            return $"{Type.ToString().ToLower()}{Step}";
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check means an instance of a derived type never equals a base
            // instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((VersionModifier) obj);
        }

        public bool Equals(VersionModifier other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Type == other.Type && Step == other.Step;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Example: Rc (2) with step 5 gives (2 * 397) ^ 5 = 794 ^ 5 = 799.
                return ((int)Type * 397) ^ Step;
            }
        }

        public static bool operator ==(VersionModifier a, VersionModifier b)
        {
            // The static object.Equals treats two nulls as equal and one null as unequal, and
            // otherwise calls the virtual Equals.
            return Equals(a, b);
        }

        public static bool operator !=(VersionModifier a, VersionModifier b)
        {
            return !(a == b);
        }

        public int CompareTo(VersionModifier other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            // Example: alpha3 against beta1 gives 0 - 1 = -1, so the step is never reached; rc1
            // against rc4 gives 1 - 4 = -3.
            var result = Type - other.Type;
            if (result != 0) return result;
            return Step - other.Step;
        }

        public int CompareTo(object obj)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            if (!(obj is VersionModifier o))
                throw new ArgumentException(nameof(obj));
            return CompareTo(o);
        }
    }
}
