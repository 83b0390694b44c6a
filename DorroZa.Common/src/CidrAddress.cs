using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace DorroZa.Common
{
    public class CidrAddress : IEquatable<CidrAddress>, IComparable<CidrAddress>, IComparable
    {
        private static readonly Regex s_cidrRegex = new Regex(@"^(?<o1>[0-9]{1,3})\.(?<o2>[0-9]{1,3})\.(?<o3>[0-9]{1,3})\.(?<o4>[0-9]{1,3})/(?<bits>[0-9]{1,2})$",
                                                              RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Creates Cidr address equal to <see cref="ZeroAddress"/>.
        /// </summary>
        public CidrAddress()
        {
            // Copies the shared ZeroAddress, so this constructor must not run before that static
            // property is set.
            IpAddress = ZeroAddress.IpAddress;
            BitCount = ZeroAddress.BitCount;
        }

        /// <summary>
        /// Constructs Cidr address from its string represenattion.
        /// </summary>
        /// <param name="address">Cidr address string representation.</param>
        /// <exception cref="ArgumentNullException">Param is null</exception>
        /// <exception cref="ArgumentException">Address string is not well formed.</exception>
        public CidrAddress(string address)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }

            Match m = s_cidrRegex.Match(address);
            if (!m.Success)
            {
                throw new ArgumentException("Invalid CIDR address.", "address");
            }

            // int.Parse cannot fail here because the regex has already limited each group to at
            // most three ASCII digits.
            int o1 = int.Parse(m.Groups["o1"].Value);
            int o2 = int.Parse(m.Groups["o2"].Value);
            int o3 = int.Parse(m.Groups["o3"].Value);
            int o4 = int.Parse(m.Groups["o4"].Value);
            int bits = int.Parse(m.Groups["bits"].Value);
            
            if (!ValidOctet(o1)) 
            {
                throw new ArgumentException("Invalid CIDR address.", "address");
            }
            if (!ValidOctet(o2))
            {
                throw new ArgumentException("Invalid CIDR address.", "address");
            }
            if (!ValidOctet(o3))
            {
                throw new ArgumentException("Invalid CIDR address.", "address");
            }
            if (!ValidOctet(o4))
            {
                throw new ArgumentException("Invalid CIDR address.", "address");
            }
            if (!ValidBits(bits))
            {
                throw new ArgumentException("Invalid CIDR address.", "address");
            }

            // The casts are lossless because every octet was range checked above.
            IpAddress = new IPAddress(new[] {(byte)o1, (byte)o2, (byte)o3, (byte)o4});
            BitCount = bits;
        }

        /// <summary>
        /// Constructs Cidr address from IP address and prefix bit count.
        /// </summary>
        /// <param name="ipAddress">IP Address.</param>
        /// <param name="bits">Prefix bit count</param>
        /// <exception cref="ArgumentNullException">First param is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Second param is out of 0-32 range.</exception>
        public CidrAddress(IPAddress ipAddress, int bits)
        {
            if (ipAddress == null)
            {
                throw new ArgumentNullException("ipAddress");
            }
            if (!ValidBits(bits))
            {
                throw new ArgumentOutOfRangeException("bits");
            }

            // The address is kept as given, host bits included, and is not checked for being IPv4.
            // Netmask and the bitwise helpers assume four bytes.
            IpAddress = ipAddress;
            BitCount = bits;
        }

        /// <summary>
        /// Constructs Cidr address from IP address and netmask.
        /// </summary>
        /// <param name="ipAddress">IP Address.</param>
        /// <param name="netmask">Netmask.</param>
        /// <exception cref="ArgumentNullException">First param is null.</exception>
        /// <exception cref="ArgumentException">Second param is null or not valid netmask.</exception>
        public CidrAddress(IPAddress ipAddress, IPAddress netmask)
        {
            if (ipAddress == null)
            {
                throw new ArgumentNullException("ipAddress");
            }
            if (netmask == null)
            {
                throw new ArgumentNullException("netmask");
            }

            if (!ValidMask(netmask))
            {
                throw new ArgumentException("Invalid netmask.", "netmask");
            }

            IpAddress = ipAddress;
            BitCount = MakeBitCount(netmask);
        }

        /// <summary>
        /// IP address part of Cidr address.
        /// </summary>
        public IPAddress IpAddress { get; }

        /// <summary>
        /// Number of significant bits in Cidr address.
        /// </summary>
        public int BitCount { get; }

        /// <summary>
        /// Size of address space, covered by that address. Total
        /// number of possible host addresses.
        /// </summary>
        public uint AddressSpaceSize
        {
            // Math.Pow returns a double. For /0 the result is 2^32, which is too big for a uint,
            // so that case must not rely on this value.
            get { return (uint)Math.Pow(2, (32 - BitCount)); }
        }

        /// <summary>
        /// Returns normalized version of Cidr address.
        /// </summary>
        public CidrAddress NetworkAddress
        {
            get
            {
                return new CidrAddress(IpAddress.And(Netmask), BitCount);
            }
        }

        /// <summary>
        /// Returns netmask, corresponding to prefix length.
        /// </summary>
        public IPAddress Netmask
        {
            get
            {
                // /0 and /32 are handled on their own so the loop below only covers prefix lengths
                // 1 to 31.
                if (BitCount == 0)
                {
                    return new IPAddress(0);
                }
                if (BitCount == 32)
                {
                    return new IPAddress(uint.MaxValue);
                }

                uint mask = uint.MaxValue;
                // Clears the lowest (32 - BitCount) bits. For /24 the lowest 8 bits are cleared,
                // giving 0xFFFFFF00, which is 255.255.255.0.
                for (int i = 0; i < (32 - BitCount); i++)
                {
                    mask = (uint)(mask ^ ((uint)1 << i));
                }

                // Bytes are written most significant first, so the mask does not depend on the
                // byte order of the host.
                byte b0 = (byte)((mask >> 24) & 0xFF);
                byte b1 = (byte)((mask >> 16) & 0xFF);
                byte b2 = (byte)((mask >> 8) & 0XFF);
                byte b3 = (byte)(mask & 0xFF);

                return new IPAddress(new[] {b0, b1, b2, b3});
            }
        }

        /// <summary>
        /// Broadcast address corresponding to Cidr address.
        /// </summary>
        public IPAddress BroadcastAddress
        {
            get { return (Netmask.And(IpAddress).Xor(Netmask.Invert())); }
        }

        /// <summary>
        /// Checks wheter cidr address includes specified <paramref name="ip"/>.
        /// </summary>
        /// <param name="ip">Ip address to check.</param>
        /// <returns>True when this cidr address includes provided IP address, otherwise - false.</returns>
        public bool Includes(IPAddress ip)
        {
            // Compares both addresses only in their network bits. With /0 every address matches.
            return IpAddress.And(Netmask).Equals(ip.And(Netmask));
        }

        private static bool ValidOctet(int o)
        {
            return o >= 0 && o <= 255;
        }

        private static bool ValidBits(int bits)
        {
            return bits >= 0 && bits <= 32;
        }

        private static bool ValidMask(IPAddress netmask)
        {
            uint num = BitConverter.ToUInt32(netmask.GetAddressBytes().Reverse().ToArray(), 0);
            if (num == 0)
            {
                return true;
            }

            // For a valid mask, ~num is a run of low ones, like 0x000000FF. Adding one then gives
            // a single bit with no overlap, so the AND is zero.
            uint mask = ~num;
            return (((mask + 1) & mask) == 0);
        }

        private static int MakeBitCount(IPAddress netmask)
        {
            uint num = BitConverter.ToUInt32(netmask.GetAddressBytes().Reverse().ToArray(), 0);
            // Counts trailing zero bits. The first set bit found at position i gives a prefix of
            // 32 - i, so 0xFFFFFF00 gives i = 8 and /24.
            for (int i = 0; i < 32; i++)
            {
                if ((num & 0x01) == 0x01)
                {
                    return 32 - i;
                }
                else
                {
                    num >>= 1;
                }
            }

            // Reached only for the all-zero mask, which maps to /0.
            return 0;
        }

        /// <summary>
        /// Predefined special Cidr address which represents 'any' host address.
        /// </summary>
        public static CidrAddress ZeroAddress { get; } = new CidrAddress(IPAddress.Any, 0);

        /// <summary>
        /// Cidr address which represents all 169.254.x.x addresses.
        /// </summary>
        public static CidrAddress LinkLocalNetworkAddress { get; } = new CidrAddress("169.254.0.0/16");

        /// <summary>
        /// Tries to construct CidrAddress instance from its string representation.
        /// </summary>
        /// <param name="addressText">String representation of Cidr address.</param>
        /// <param name="address">Constructed address, valid only when method returns true.</param>
        /// <returns>Returns false when cannot construct Cidr address from given string.</returns>
        public static bool TryParse(string addressText, out CidrAddress address)
        {
            // Every exception becomes false, including null input.
            try
            {
                address = new CidrAddress(addressText);
                return true;
            }
            catch
            {
                address = null;
                return false;
            }
        }

        /// <summary>
        /// Returns string representation of CidrAddress.
        /// </summary>
        /// <returns>Returns string representation of CidrAddress.</returns>
        public override string ToString()
        {
            return $"{IpAddress}/{BitCount}";
        }

        /// <summary>
        /// Checks whether two Cidr addresses are equal.
        /// </summary>
        /// <param name="obj">Other Cidr address.</param>
        /// <returns>True, when two objects are address objects and are equal.</returns>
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

            // Requires the exact same runtime type, so a subclass instance never equals a base
            // instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((CidrAddress)obj);
        }

        /// <summary>
        /// Checks whether two Cidr addresses are equal.
        /// </summary>
        /// <param name="other">Other Cidr address.</param>
        /// <returns>True, when two objects are address objects and are equal.</returns>
        public bool Equals(CidrAddress other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return IpAddress.Equals(other.IpAddress) && BitCount == other.BitCount;
        }

        /// <summary>
        /// Returns hash code for Cidr address.
        /// </summary>
        /// <returns>Hash code for Cidr address.</returns>
        public override int GetHashCode()
        {
            // Uses the same two fields as Equals, so equal values get equal hashes.
            return (IpAddress.GetHashCode() * 397) ^ BitCount;
        }

        /// <summary>
        /// Checks whether two Cidr addresses are equal.
        /// </summary>
        /// <param name="left">Left Cidr address.</param>
        /// <param name="right">Right Cidr address.</param>
        /// <returns>True when address are are equal.</returns>
        public static bool operator ==(CidrAddress left, CidrAddress right)
        {
            // This is object.Equals, which treats two nulls as equal and one null as unequal
            // without calling an overload.
            return Equals(left, right);
        }

        /// <summary>
        /// Checks whether two Cidr addresses are not equal
        /// </summary>
        /// <param name="left">Left Cidr address.</param>
        /// <param name="right">Right Cidr address.</param>
        /// <returns>True when address are are not equal.</returns>
        public static bool operator !=(CidrAddress left, CidrAddress right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Compares the current instance with another object of the same type
        /// </summary>
        /// <param name="obj">An object to compare with this instance.</param>
        /// <returns>
        /// A value that indicates the relative order of the objects being compared. 
        /// The return value has these meanings:
        /// 
        /// <list type="bullet">
        /// <item>Less than zero when this instance precedes <paramref name="obj" /> in the sort order.</item>
        /// <item>Zero when this instance occurs in the same position as <paramref name="obj" /> in the sort order.</item>
        /// <item>Greater than zero when this instance follows <paramref name="obj" /> in the sort order.</item>
        /// </list>
        /// </returns>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            if (!(obj is CidrAddress))
            {
                throw new ArgumentException(
                    $"Can't compare objects of type {GetType().Name} with objects of type {obj.GetType().Name}");
            }

            return CompareTo((CidrAddress)obj);
        }

        /// <summary>
        /// Compares the current instance with another object of the same type
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <returns>
        /// A value that indicates the relative order of the objects being compared. 
        /// The return value has these meanings:
        /// 
        /// <list type="bullet">
        /// <item>Less than zero when this instance precedes <paramref name="other" /> in the sort order.</item>
        /// <item>Zero when this instance occurs in the same position as <paramref name="other" /> in the sort order.</item>
        /// <item>Greater than zero when this instance follows <paramref name="other" /> in the sort order.</item>
        /// </list>
        /// 
        /// </returns>
        public int CompareTo(CidrAddress other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            // Mixing IPv4 and IPv6 throws instead of producing an order.
            if (IpAddress.AddressFamily != other.IpAddress.AddressFamily)
            {
                throw new ArgumentException(
                    $"Can't compare CidrAddress of address type {IpAddress.AddressFamily} with CidrArress of address type {other.IpAddress.AddressFamily}");
            }

            var left = IpAddress.GetAddressBytes();
            var right = other.IpAddress.GetAddressBytes();
            for (int i = 0; i < left.Length; i++)
            {
                var comparison = left[i] - right[i];
                if (comparison != 0)
                {
                    return comparison;
                }
            }

            return BitCount - other.BitCount;
        }
    }
}
