using System;
using System.Linq;
using System.Net;

namespace DorroZa.Common
{
    public static class IPAddressExtensions
    {
        /// <summary>
        /// Represents a bitwise negation of IP address.
        /// </summary>
        /// <param name="address">IP address.</param>
        /// <returns>Inverted IP address.</returns>
        public static IPAddress Invert(this IPAddress address)
        {
            // Works on any address length, 4 bytes for IPv4 and 16 for IPv6.
            return new IPAddress(address.GetAddressBytes().Select(b => (byte)(~b)).ToArray());
        }

        /// <summary>
        /// Represents a bitwise AND operation result on two IP addresses.
        /// </summary>
        /// <param name="left">Left IP address.</param>
        /// <param name="right">Right IP address.</param>
        /// <returns>Bitwise AND operation result.</returns>
        public static IPAddress And(this IPAddress left, IPAddress right)
        {
            // Zip stops at the shorter array, so mixing IPv4 and IPv6 gives a 4-byte result.
            return new IPAddress(left.GetAddressBytes().Zip(right.GetAddressBytes(), (l, r) => (byte)(l & r)).ToArray());
        }

        /// <summary>
        /// Represents a bitwise OR operation result on two IP addresses.
        /// </summary>
        /// <param name="left">Left IP address.</param>
        /// <param name="right">Right IP address.</param>
        /// <returns>Bitwise OR operation result.</returns>
        public static IPAddress Or(this IPAddress left, IPAddress right)
        {
            return new IPAddress(left.GetAddressBytes().Zip(right.GetAddressBytes(), (l, r) => (byte)(l | r)).ToArray());
        }

        /// <summary>
        /// Represents a bitwise XOR operation result on two IP addresses.
        /// </summary>
        /// <param name="left">Left IP address.</param>
        /// <param name="right">Right IP address.</param>
        /// <returns>Bitwise XOR operation result.</returns>
        public static IPAddress Xor(this IPAddress left, IPAddress right)
        {
            return new IPAddress(left.GetAddressBytes().Zip(right.GetAddressBytes(), (l, r) => (byte)(l ^ r)).ToArray());
        }

        /// <summary>
        /// Increments IP address by 1.
        /// </summary>
        /// <param name="address">IP address to be incremented.</param>
        /// <returns>Incremented IP address.</returns>
        public static IPAddress Increment(this IPAddress address)
        {
            return Increment(address, 1);
        }

        /// <summary>
        /// Decrements IP address by 1.
        /// </summary>
        /// <param name="address">IP address to be decremented.</param>
        /// <returns>Decremented IP address.</returns>
        public static IPAddress Decrement(this IPAddress address)
        {
            return Decrement(address, 1);
        }

        /// <summary>
        /// Increments specified IP address.
        /// </summary>
        /// <param name="address">IP address to be incremented.</param>
        /// <param name="increment">Increment amount.</param>
        /// <returns>Incremented IP address.</returns>
        public static IPAddress Increment(this IPAddress address, uint increment)
        {
            uint raw = MakeRaw(address) + increment;
            return ConstructFromRaw(raw);
        }

        /// <summary>
        /// Decrements specified IP address.
        /// </summary>
        /// <param name="address">IP address to be decremented.</param>
        /// <param name="increment">Increment amount.</param>
        /// <returns>Dectremented IP address.</returns>
        public static IPAddress Decrement(this IPAddress address, uint increment)
        {
            return ConstructFromRaw(MakeRaw(address) - increment);
        }

        /// <summary>
        /// Compares two IP addresses.
        /// </summary>
        /// <param name="left">Left IP address.</param>
        /// <param name="right">Right IP address.</param>
        /// <returns>
        /// Returns zero when IP are equal, greater than zero when right IP address is less than left,
        /// less than zero when right IP address is greater than left.
        /// </returns>
        public static long Compare(this IPAddress left, IPAddress right)
        {
            // Computed in long so the difference of two uint values can't overflow. The result
            // ranges over ±(2^32 - 1).
            return (long)MakeRaw(left) - (long)MakeRaw(right);
        }

        /// <summary>
        /// Represents IP address as a 32bit numerical value.
        /// </summary>
        /// <param name="address">IP address to be represented as value,</param>
        /// <returns>32 bit unsigned integer representation of IP address.</returns>
        private static uint MakeRaw(IPAddress address)
        {
            return BitConverter.ToUInt32(address.GetAddressBytes().Reverse().ToArray(), 0);
        }

        private static IPAddress ConstructFromRaw(uint raw)
        {
            // Undoes MakeRaw: GetBytes gives the low byte first, and reversing restores network
            // order.
            var bytes = BitConverter.GetBytes(raw);
            return new IPAddress(bytes.Reverse().ToArray());
        }
    }

}
