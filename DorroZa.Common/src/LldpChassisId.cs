using System;
using System.Linq;
using System.Net;

namespace DorroZa.Common
{
    /// <summary>
    /// Immutable LLDP chassis identifier made of a type and text. Equality is case-sensitive but
    /// ordering ignores case, so "ab" and "AB" are unequal yet compare as 0. Sorted lookups and
    /// hashed lookups can therefore disagree.
    /// </summary>
    public class LldpChassisId : IEquatable<LldpChassisId>, IComparable<LldpChassisId>, IComparable
    {
        /// <summary>
        /// Returns new instance of LLDP chassis id which is represented by mac address.
        /// </summary>
        /// <param name="macAddress">MAC address object</param>
        /// <returns></returns>
        public static LldpChassisId MacAddress(MacAddress macAddress)
        {
            // The MAC is stored as its ToString text, so equality depends on that format. A raw
            // string passed to Value directly may not match.
            return new LldpChassisId(LldpChassisIdType.MacAddress, macAddress.ToString());
        }

        /// <summary>
        /// Returns new instance of LLDP chassis id which is represented by mac address.
        /// </summary>
        /// <param name="macAddress">MAC address value string.</param>
        /// <returns></returns>
        public static LldpChassisId MacAddress(string macAddress)
        {
            return MacAddress(new MacAddress(macAddress));
        }

        /// <summary>
        /// Returns new instance of LLDP chassis id which is represented by network address.
        /// </summary>
        /// <param name="ipAddress">IP address.</param>
        /// <returns></returns>
        public static LldpChassisId NetworkAddress(IPAddress ipAddress)
        {
            // The value has no address-family marker, so IPv4 and IPv6 text share one type.
            return new LldpChassisId(LldpChassisIdType.NetworkAddress, ipAddress.ToString());
        }

        /// <summary>
        /// Returns new instance of LLDP chassis id which is represented by network address.
        /// </summary>
        /// <param name="address">Address string representation.</param>
        /// <returns></returns>
        public static LldpChassisId NetworkAddress(string address)
        {
            return new LldpChassisId(LldpChassisIdType.NetworkAddress, address);
        }

        /// <summary>
        /// Returns new instance of LLDP chassis id which is represented by locally assigned identifier.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static LldpChassisId LocallyAssigned(string value)
        {
            return new LldpChassisId(LldpChassisIdType.LocallyAssigned, value);
        }

        /// <summary>
        /// Returns new instance of LLDP chassis id which is represented by interface alias.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static LldpChassisId InterfaceAlias(string value)
        {
            return new LldpChassisId(LldpChassisIdType.InterfaceAlias, value);
        }

        /// <summary>
        /// Returns new instance of LLDP chassis id which is represented by port component value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static LldpChassisId PortComponent(string value)
        {
            return new LldpChassisId(LldpChassisIdType.PortComponent, value);
        }

        /// <summary>
        /// Returns new instance of LLDP chassis id which is represented by chassis component value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static LldpChassisId ChassisComponent(string value)
        {
            return new LldpChassisId(LldpChassisIdType.ChassisComponent, value);
        }

        /// <summary>
        /// Returns new instance of LLDP chassis id which is represented by interface name value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static LldpChassisId InterfaceName(string value)
        {
            return new LldpChassisId(LldpChassisIdType.InterfaceName, value);
        }

        /// <summary>
        /// Returns new instance of LLDP chassis id which is represented by reserved value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static LldpChassisId Reserved(string value)
        {
            return new LldpChassisId(LldpChassisIdType.Reserved, value);
        }

        /// <summary>
        /// Returns new instance of LLDP chassis id which is represented by reserved value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static LldpChassisId Reserved(byte[] value)
        {
            // Bytes become upper-case hex without separators, so { 0x0A, 0xFF } gives "0AFF". A
            // null array throws.
            return new LldpChassisId(LldpChassisIdType.Reserved, string.Join("", value.Select(b => b.ToString("X2"))));
        }

        /// <summary>
        /// Returns text represnetaion of LLDP chassis identifier.
        /// </summary>
        public string Value { get; }
        /// <summary>
        /// Returns type of LLDP chassis identifier.
        /// </summary>
        public LldpChassisIdType Type { get; }

        /// <summary>
        /// Constructs LLDP chassis identifier.
        /// </summary>
        /// <param name="type">Type of chassis identifier.</param>
        /// <param name="value">Text representaion of chassis identifier.</param>
        public LldpChassisId(LldpChassisIdType type, string value)
        {
            Type = type;
            // Value may be null. Hashing and comparison handle that case.
            Value = value;
        }

        /// <summary>
        /// Returns LLDP chassis identifier in text representation.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("{0}: {1}", Type, Value);
        }

        /// <summary>
        /// Checks whether two LLDP chassis identifiers are equal.
        /// </summary>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((LldpChassisId)obj);
        }

        public bool Equals(LldpChassisId other)
        {
            // Here == calls the overloaded operator, which goes to object.Equals. That returns
            // early on null before coming back here, so there is no recursion.
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Type == other.Type && string.Equals(Value, other.Value);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((int)Type * 397) ^ (Value?.GetHashCode() ?? 0);
            }
        }

        public static bool operator ==(LldpChassisId left, LldpChassisId right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(LldpChassisId left, LldpChassisId right)
        {
            return !Equals(left, right);
        }

        public int CompareTo(LldpChassisId other)
        {
            if (other == null)
            {
                // A null, or through CompareTo(object) any non-LldpChassisId, throws instead of
                // sorting first.
                throw new ArgumentException();
            }

            // Orders by the numeric value of the enum first, then by text.
            int typeResult = (int)(Type - other.Type);
            if (typeResult != 0)
            {
                return typeResult;
            }

            return string.Compare(Value ?? "", other.Value ?? "", StringComparison.OrdinalIgnoreCase);
        }

        public int CompareTo(object obj)
        {
            // "as" turns a different type into null, which the typed overload rejects.
            return CompareTo(obj as LldpChassisId);
        }
    }
}
