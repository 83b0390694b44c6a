using System;
using System.Linq;
using System.Net;

namespace DorroZa.Common
{
    /// <summary>
    /// Immutable LLDP port identifier made of a type and text. Equality is case-sensitive but
    /// ordering ignores case, so "Gi1" and "GI1" are unequal yet compare as 0.
    /// </summary>
    public class LldpPortId : IEquatable<LldpPortId>, IComparable<LldpPortId>, IComparable
    {
        /// <summary>
        /// Returns new instance of LLDP port id which is represented by mac address.
        /// </summary>
        /// <param name="macAddress">MAC address object</param>
        /// <returns></returns>
        public static LldpPortId MacAddress(MacAddress macAddress)
        {
            // The MAC is stored as its ToString text, so equality depends on that format.
            return new LldpPortId(LldpPortIdType.MacAddress, macAddress.ToString());
        }

        /// <summary>
        /// Returns new instance of LLDP port id which is represented by mac address.
        /// </summary>
        /// <param name="macAddress">MAC address value string.</param>
        /// <returns></returns>
        public static LldpPortId MacAddress(string macAddress)
        {
            return MacAddress(new MacAddress(macAddress));
        }

        /// <summary>
        /// Returns new instance of LLDP port id which is represented by network address.
        /// </summary>
        /// <param name="ipAddress">IP address.</param>
        /// <returns></returns>
        public static LldpPortId NetworkAddress(IPAddress ipAddress)
        {
            return new LldpPortId(LldpPortIdType.NetworkAddress, ipAddress.ToString());
        }

        /// <summary>
        /// Returns new instance of LLDP port id which is represented by network address.
        /// </summary>
        /// <param name="address">Address string representation.</param>
        /// <returns></returns>
        public static LldpPortId NetworkAddress(string address)
        {
            return new LldpPortId(LldpPortIdType.NetworkAddress, address);
        }

        /// <summary>
        /// Returns new instance of LLDP port id which is represented by locally assigned identifier.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static LldpPortId LocallyAssigned(string value)
        {
            return new LldpPortId(LldpPortIdType.LocallyAssigned, value);
        }

        /// <summary>
        /// Returns new instance of LLDP port id which is represented by interface alias.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static LldpPortId InterfaceAlias(string value)
        {
            return new LldpPortId(LldpPortIdType.InterfaceAlias, value);
        }

        /// <summary>
        /// Returns new instance of LLDP port id which is represented by port component value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static LldpPortId PortComponent(string value)
        {
            return new LldpPortId(LldpPortIdType.PortComponent, value);
        }

        /// <summary>
        /// Returns new instance of LLDP port id which is represented by interface name value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static LldpPortId InterfaceName(string value)
        {
            return new LldpPortId(LldpPortIdType.InterfaceName, value);
        }

        /// <summary>
        /// Returns new instance of LLDP port id which is represented by agent circuit id value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static LldpPortId AgentCircuitId(string value)
        {
            return new LldpPortId(LldpPortIdType.AgentCircuitId, value);
        }

        /// <summary>
        /// Returns new instance of LLDP port id which is represented by reserved value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static LldpPortId Reserved(string value)
        {
            return new LldpPortId(LldpPortIdType.Reserved, value);
        }

        /// <summary>
        /// Returns new instance of LLDP port id which is represented by reserved value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static LldpPortId Reserved(byte[] value)
        {
            // Bytes become upper-case hex without separators, so { 0x0A, 0xFF } gives "0AFF". A
            // null array throws.
            return new LldpPortId(LldpPortIdType.Reserved, string.Join("", value.Select(b => b.ToString("X2"))));
        }

        /// <summary>
        /// Returns text represnetaion of LLDP port identifier.
        /// </summary>
        public string Value { get; }
        /// <summary>
        /// Returns type of LLDP port identifier.
        /// </summary>
        public LldpPortIdType Type { get; }

        /// <summary>
        /// Constructs LLDP port identifier.
        /// </summary>
        /// <param name="type">Type of port identifier.</param>
        /// <param name="value">Text representaion of port identifier.</param>
        public LldpPortId(LldpPortIdType type, string value)
        {
            Type = type;
            // Value may be null. Hashing and comparison handle that case.
            Value = value;
        }

        /// <summary>
        /// Returns LLDP port identifier in text representation.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("{0}: {1}", Type, Value);
        }

        /// <summary>
        /// Checks whether two LLDP port identifiers are equal.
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

            return Equals((LldpPortId)obj);
        }

        public bool Equals(LldpPortId other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Compares text with case sensitivity, unlike CompareTo.
            return Type == other.Type && string.Equals(Value, other.Value);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((int)Type * 397) ^ (Value?.GetHashCode() ?? 0);
            }
        }

        public static bool operator ==(LldpPortId left, LldpPortId right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(LldpPortId left, LldpPortId right)
        {
            return !Equals(left, right);
        }

        public int CompareTo(LldpPortId other)
        {
            if (other == null)
            {
                // A null, or through CompareTo(object) any non-LldpPortId, throws.
                throw new ArgumentException();
            }

            // Orders by the numeric value of the enum first, then by text ignoring case.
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
            return CompareTo(obj as LldpPortId);
        }
    }
}
