/*
 * Port name that pairs a port type with a non-null text, which ToString returns unchanged.
 * Equality requires both the base class comparison and an exact, case-sensitive match of the text.
 * The hash mixes the base hash with the hash of the text, so equal instances hash alike as long as
 * the base hash is consistent with the base equality.
 */
using System;

namespace DorroZa.Common
{
    public class SingleGenericPortName : TypedSinglePortName, IEquatable<SingleGenericPortName>
    {
        private readonly string m_value;

        public SingleGenericPortName(PortType portType, string value)
            : base(portType, null)
        {
            // Rejecting null here means ToString and GetHashCode never need their own null checks.
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            m_value = value;
        }

        public override string ToString()
        {
            return m_value;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Unlike an exact type check, this test also accepts subclasses of
            // SingleGenericPortName as candidates.
            if (!(obj is SingleGenericPortName))
            {
                return false;
            }

            return Equals((SingleGenericPortName) obj);
        }

        public bool Equals(SingleGenericPortName other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return base.Equals(other) && string.Equals(m_value, other.m_value);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiply by 397 wrap on overflow instead of throwing.
                return (base.GetHashCode() * 397) ^ m_value.GetHashCode();
            }
        }
    }
}
