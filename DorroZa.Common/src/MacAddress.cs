/*
 * Holds a MAC address as a private six-byte array that no member changes after construction.
 * ParseBytes is the one parser: the string constructor throws FormatException when it returns
 * null, while IsValid and TryParse turn that into false. Equality, hash and ToString all work on
 * the bytes, so different text forms of the same address are equal and print alike.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DorroZa.Common
{
    /// <summary>
    /// An immutable 6-byte hardware address. Its text is six upper-case hex pairs joined by ":",
    /// e.g. "00:07:7C:1A:2B:3C"; ":" or "-" separated text in either case is accepted.
    /// </summary>
    public class MacAddress : IEquatable<MacAddress>
    {
        private const int Length = 6;

        /// <summary>
        /// Always exactly Length bytes; both constructors check or build that.
        /// </summary>
        private readonly byte[] m_bytes;

        /// <summary>
        /// The bytes are copied, so later changes to the array do not alter the address.
        /// </summary>
        public MacAddress(byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }
            if (bytes.Length != Length)
            {
                throw new ArgumentException("A MAC address has 6 bytes", nameof(bytes));
            }

            m_bytes = bytes.ToArray();
        }

        public MacAddress(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }
            // ParseBytes ignores surrounding whitespace; any other deviation ends in a
            // FormatException.
            m_bytes = ParseBytes(text);
            if (m_bytes == null)
            {
                throw new FormatException(string.Format("Invalid MAC address: {0}", text));
            }
        }

        public IReadOnlyList<byte> RawBytes => m_bytes;

        /// <summary>
        /// The first three bytes (the vendor's OUI) followed by three zero bytes.
        /// </summary>
        public MacAddress OuiAddress => new MacAddress(m_bytes.Take(3).Concat(new byte[Length - 3]).ToArray());

        public static bool IsValid(string text)
        {
            return text != null && ParseBytes(text) != null;
        }

        public static bool TryParse(string text, out MacAddress macAddress)
        {
            // The text is parsed twice, once to validate and once in the constructor. TryParse
            // therefore never throws, and returns false for null.
            macAddress = IsValid(text) ? new MacAddress(text) : null;
            return macAddress != null;
        }

        private static byte[] ParseBytes(string text)
        {
            // Either separator works and they may be mixed: "00-07:7c-1a:2B-3c" splits into six
            // octets.
            var octets = text.Trim().Split(':', '-');
            // Each octet must be exactly two characters, so "0:7:7C:1A:2B:3C" is rejected, and a
            // trailing separator makes seven parts.
            if (octets.Length != Length || octets.Any(o => o.Length != 2))
            {
                return null;
            }

            var bytes = new byte[Length];
            for (var i = 0; i < Length; i++)
            {
                // Two hex digits always fit a byte. AllowHexSpecifier takes either case but no
                // "0x" prefix, so "7c" gives 0x7C and "g1" fails.
                if (!byte.TryParse(octets[i], NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out bytes[i]))
                {
                    return null;
                }
            }
            return bytes;
        }

        public override string ToString()
        {
            // X2 pads and upper-cases, so byte 0x0a prints as "0A".
            return string.Join(":", m_bytes.Select(b => b.ToString("X2")));
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MacAddress);
        }

        public bool Equals(MacAddress other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return m_bytes.SequenceEqual(other.m_bytes);
        }

        public override int GetHashCode()
        {
            // Unchecked so overflow wraps: starting at 17, byte 0x00 gives 527, then byte 0x07
            // gives 527*31+7 = 16344.
            return m_bytes.Aggregate(17, (hash, b) => unchecked(hash * 31 + b));
        }

        public static bool operator ==(MacAddress left, MacAddress right)
        {
            // The static object.Equals returns true for two nulls and false for one, and otherwise
            // calls the override, so neither operator throws on null.
            return Equals(left, right);
        }

        public static bool operator !=(MacAddress left, MacAddress right)
        {
            return !Equals(left, right);
        }
    }
}
