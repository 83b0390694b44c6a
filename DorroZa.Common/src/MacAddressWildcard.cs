using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DorroZa.Common
{
    /// <summary>
    /// A hardware-address filter made of 0 to 6 leading octets. An octet count under 6 means a
    /// trailing *, so "DC:FB:02:*" matches any address that starts with those three bytes.
    /// </summary>
    public class MacAddressWildcard
    {
        private static readonly Regex s_hexRegex = new Regex("^[0-9a-f]{2}$",
            RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private readonly byte[] m_bytes;
        private readonly string m_stringRepresentation;

        public MacAddressWildcard(string wildcard)
        {
            if (wildcard == null)
            {
                throw new ArgumentNullException(nameof(wildcard));
            }

            // Each octet must be exactly two hex digits. "A:..." is rejected, and a full address
            // needs all six octets.
            var octets = wildcard.Split(':');
            if (!IsValidOctetSequence(octets))
            {
                throw new FormatException("Invalid MAC address/filter");
            }

            // The asterisk is dropped, so "12:34:*" gives two bytes and the length of m_bytes is
            // the prefix length.
            m_bytes = octets.Where(IsHexNumber).Select(c =>
                    byte.Parse(c, NumberStyles.HexNumber, CultureInfo.InvariantCulture))
                .ToArray();
            m_stringRepresentation = MakeStringRepresentation(m_bytes);
        }

        public static bool IsValidWildcardString(string wildcard)
        {
            if (wildcard == null)
            {
                throw new ArgumentNullException(nameof(wildcard));
            }

            var octets = wildcard.Split(':');
            return IsValidOctetSequence(octets);
        }

        /// <summary>
        /// A null address becomes a null string, so the string constructor throws
        /// ArgumentNullException.
        /// </summary>
        public MacAddressWildcard(MacAddress macAddress) : this(macAddress?.ToString())
        {
        }

        private MacAddressWildcard(byte[] bytes)
        {
            m_bytes = bytes;
            m_stringRepresentation = MakeStringRepresentation(m_bytes);
        }

        private string MakeStringRepresentation(byte[] bytes)
        {
            // "*" on its own, with no bytes, matches everything.
            if (bytes.Length == 0)
            {
                return "*";
            }

            var sb = new StringBuilder(string.Join(":", bytes.Select(b => b.ToString("X2"))));
            // A full 6-byte prefix gets no ":*", so its text is a plain address in uppercase hex.
            if (bytes.Length < 6)
            {
                sb.Append(":*");
            }

            return sb.ToString();
        }

        private static bool IsAsterisk(string segment)
        {
            return segment == "*";
        }

        private static bool IsHexNumber(string segment)
        {
            return s_hexRegex.IsMatch(segment);
        }

        private static bool IsHexNumberOrAsterisk(string segment)
        {
            return IsAsterisk(segment) || IsHexNumber(segment);
        }

        private static bool IsValidOctetSequence(string[] octets)
        {
            // More than 6 octets, or any octet that is neither hex nor *, is rejected at once.
            if ((octets.Length == 0) || (octets.Length > 6) || !octets.All(IsHexNumberOrAsterisk))
            {
                return false;
            }

            // Only allow one asterisk which must be at the end
            var firstAsterisk = octets.FirstIndexOrDefault(IsAsterisk);
            if (firstAsterisk == null)
            {
                if (octets.Length != 6)
                {
                    return false;
                }
            }
            else if (firstAsterisk.Value != octets.Length - 1)
            {
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            return m_stringRepresentation;
        }

        public bool IsWildcard => (m_bytes.Length != 6);

        public bool HasOuiPrefix => (m_bytes.Length >= 3);

        public int WildcardLength => m_bytes.Length;

        /// <summary>
        /// Creates a new MacAddress composed of the OUI prefix from the current object and the remaining address bytes
        /// set to zero. So a wildcard of DC:FB:02:39:* would result in a MAC address of DC:FB:02:00:00:00
        /// </summary>
        /// <value>The OUI address.</value>
        /// <exception cref="System.InvalidOperationException">A MAC address filter with less than 3 address components has no OUI</exception>
        public MacAddress OuiAddress
        {
            get
            {
                if (m_bytes.Length < 3)
                {
                    throw new InvalidOperationException(
                        "A MAC address filter with less than 3 address components has no OUI");
                }

                // Pads the first three bytes with three zero bytes to make a full 6-byte address.
                return new MacAddress(m_bytes.Take(3).Concat(new byte[6 - 3]).ToArray());
            }
        }

        public string OuiAddressAsText
        {
            get
            {
                if (m_bytes.Length < 3)
                {
                    throw new InvalidOperationException(
                        "A MAC address filter with less than 3 address components has no OUI");
                }

                return string.Join(":", m_bytes.Take(3).Select(b => b.ToString("X2")));
            }
        }

        public bool Includes(MacAddress macAddress)
        {
            // Zip stops at the shorter sequence, so only the prefix bytes are compared. An empty
            // wildcard therefore includes every address.
            return m_bytes.Zip(macAddress.RawBytes, (left, right) => (left == right)).Aggregate(true,
                (accumulated, element) => accumulated && element);
        }

        public bool Includes(MacAddressWildcard otherWildcard)
        {
            // A shorter, broader wildcard cannot fall inside a narrower one, so containment needs
            // the other prefix to be at least as long.
            if (otherWildcard.m_bytes.Length < m_bytes.Length)
            {
                return false;
            }

            return m_bytes.Zip(otherWildcard.m_bytes, (left, right) => (left == right)).Aggregate(true,
                (accumulated, element) => accumulated && element);
        }

        /// <summary>
        /// Creates a wildcard that matches both input wildcards. Returns null if the inputs share fewer than
        /// three leading octets. Please note that a wildcard with less than three octets is invalid.
        /// 
        /// Some examples:
        ///  1: 
        ///             lhs = 12:34:56:78:90:ab
        ///             rhs = 23:34:56:78:90:ab
        ///     result = null
        ///  2:
        ///             lhs = 12:34:56:78:90:*
        ///             rhs = 23:34:56:78:90:*
        ///     result  = null
        ///  3:
        ///             lhs = 12:34:56:78:90:ab
        ///             rhs = 12:78:56:78:90:ab
        ///     result  = null
        ///  4:
        ///             lhs = 12:34:56:78:90:*
        ///             rhs = 12:34:56:78:90:ab
        ///     result  = 12:34:56:*
        ///  5:
        ///             lhs = 12:34:56:78:90:ab
        ///             rhs = 12:34:56:78:90:cd
        ///     result  = 12:34:56:*
        ///  6:
        ///             lhs = 12:34:56:78:90:*
        ///             rhs = 12:34:56:78:90:*
        ///     result  = 12:34:56:*
        /// </summary>
        /// <param name="lhs">The left hand MacAddressWildcard to compare.</param>
        /// <param name="rhs">The right hand side MacAddressWildcard to compare.</param>
        /// <returns>Returns a new wildcard that is valid with both inputs, or null.</returns>
        public static MacAddressWildcard CommonWildcard(MacAddressWildcard lhs, MacAddressWildcard rhs)
        {
            if (lhs == null)
            {
                throw new ArgumentNullException(nameof(lhs));
            }

            if (rhs == null)
            {
                throw new ArgumentNullException(nameof(rhs));
            }

            // Takes the common leading bytes, stopping at the first mismatch. For example
            // 12:34:56:78 and 12:34:56:99 share 12:34:56.
            var result = lhs.m_bytes.Zip(rhs.m_bytes, (l, r) => (l != r ? null : (byte?) l)).TakeWhile(b => b != null)
                .Select(b => b.Value).ToArray();
            if (result.Length < 3)
            {
                return null; // result not valid, less than an OUI in common
            }

            // Six matching bytes means both inputs are the same full address.
            if (result.Length == 6)
            {
                return lhs; // this is no longer a wildcard, no need to construct a duplicate
            }

            // The result is cut to the OUI even when more than 3 bytes match, so merges always
            // widen to the vendor prefix.
            return new MacAddressWildcard(result.Take(3).ToArray());
        }

        /// <summary>
        /// Generates a wildcard that matches all input wildcards. Returns null if the inputs share fewer than
        /// three leading octets. Please note that a wildcard with less than three octets is invalid.
        /// </summary>
        /// <param name="wildcards">The collection of wildcards to compare.</param>
        /// <returns>The common wildcard, or null.</returns>
        public static MacAddressWildcard CommonWildcard(IEnumerable<MacAddressWildcard> wildcards)
        {
            if (wildcards == null)
            {
                throw new ArgumentNullException(nameof(wildcards));
            }

            var list = wildcards.ToList();
            // A single input is cut to its OUI. With fewer than 3 bytes this gives a short,
            // non-OUI wildcard. An empty list returns null.
            if (list.Count == 1)
            {
                return new MacAddressWildcard(list.Single().m_bytes.Take(3).ToArray());
            }

            MacAddressWildcard result = null;
            foreach (var wildcard in list)
            {
                result = result == null ? wildcard : CommonWildcard(result, wildcard);
                if (result == null)
                {
                    return null;
                }
            }

            return result;
        }

        /// <summary>
        /// Merges the inputs into OUI wildcards. Each output wildcard covers every input that
        /// shares its first three octets, and inputs with no partner are widened to their own OUI.
        /// </summary>
        public static IEnumerable<MacAddressWildcard> OuiOptimize(IEnumerable<MacAddressWildcard> inputs)
        {
            // Make sure we only handle unique items
            var allInputs = inputs.Distinct().ToList();

            // set up the inputs so each of them maps to at least themselves
            var workingSet = allInputs.ToDictionary(i => i, i => new HashSet<MacAddressWildcard> {i});

            foreach (var input in allInputs)
            {
                // check each wildcard we have outputs for to see if it has a common segment with this one
                var common = workingSet.Where(kvp => (!kvp.Key.Equals(input) && CommonWildcard(kvp.Key, input) != null))
                    .ToArray();

                // get the largest common wildcard between this one and all matching outputs
                MacAddressWildcard commonWildcard = common.Any()
                    ? CommonWildcard(input, CommonWildcard(common.Select(kvp => kvp.Key)))
                    : new MacAddressWildcard(input.m_bytes.Take(3).ToArray());

                // assign the new common part to the output collection and take over the common wildcard's inputs
                if (!workingSet.TryGetValue(commonWildcard, out var newOutList))
                {
                    // The merged wildcard may not exist yet. It starts with an empty set, and the
                    // input and any absorbed sets are then added to it.
                    workingSet.Add(commonWildcard, newOutList = new HashSet<MacAddressWildcard>());
                }

                newOutList.Add(input);

                // remove the input if it was replaced by the common wildcard
                if (!commonWildcard.Equals(input))
                {
                    // The dictionary is changed here. This is safe only because common was copied
                    // with ToArray before these changes.
                    workingSet.Remove(input);
                }

                foreach (var kvp in common)
                {
                    newOutList.UnionWith(kvp.Value);

                    // remove the old wildcard if it was not replaced
                    if (!commonWildcard.Equals(kvp.Key))
                    {
                        workingSet.Remove(kvp.Key);
                    }
                }
            }

            return workingSet.Keys;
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

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((MacAddressWildcard) obj);
        }

        /// <summary>
        /// Equality uses the text form, so keys in a dictionary or set compare by their octets and
        /// prefix length.
        /// </summary>
        protected bool Equals(MacAddressWildcard other)
        {
            return string.Equals(m_stringRepresentation, other.m_stringRepresentation);
        }

        public override int GetHashCode()
        {
            return (m_stringRepresentation.GetHashCode());
        }
    }
}
