/*
 * Parse matches the trimmed text against one regex. It builds either a numeric version with its
 * modifiers or, on any mismatch or number overflow, a text-only version whose IsValid is false.
 * Fullfills answers minimum-release checks using the numbers only, while CompareTo gives a full
 * ordering. Equals is built on CompareTo and GetHashCode on the same fields.
 * TreatSpecialTestVersionAs4x is static, so setting it changes Fullfills for every instance at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DorroZa.Common
{
    /// <summary>
    /// A firmware version "major.minor.patch" with optional modifiers, e.g. "4.16.0-beta1". A
    /// patch of "x" (unknown) counts as 0. Parse never fails: text that is no version gives an
    /// invalid version that keeps the text. Text starting with "dev" is a special test version,
    /// a developer build taken as the newest firmware, or as the newest 4.x when
    /// TreatSpecialTestVersionAs4x is set.
    /// </summary>
    public class Version : IEquatable<Version>, IComparable<Version>, IComparable
    {
        /// <summary>
        /// The modifier group may repeat: "4.16.0-beta1-rc2" captures beta1 and rc2, and the type
        /// and step captures line up by index. IgnoreCase also lets the patch be "X".
        /// </summary>
        private static readonly Regex s_versionRegex = new Regex(@"^(?<major>[0-9]+)\.(?<minor>[0-9]+)\.(?<patch>[0-9]+|x)(-(?<modifier>(?<type>alpha|beta|rc)(?<step>[0-9]+)))*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

        private const string SpecialTestVersionPrefix = "dev";

        /// <summary>
        /// Fixed points for release checks such as Fullfills(Version51).
        /// </summary>
        public static readonly Version Version5 = new Version(5, 0, 0);
        public static readonly Version Version51 = new Version(5, 1, 0);

        /// <summary>
        /// Static, so one setting holds for every version in the process.
        /// </summary>
        public static bool TreatSpecialTestVersionAs4x { get; set; }

        /// <summary>
        /// Set only for versions built from unparsable text; null for numeric ones, which ToString
        /// then formats.
        /// </summary>
        private readonly string m_text;

        public Version(int major, int minor, int patch)
            : this(major, minor, patch, new VersionModifier[0])
        {
        }

        public Version(int major, int minor, int patch, VersionModifier[] modifiers)
        {
            Major = major;
            Minor = minor;
            Patch = patch;
            // Copied, so later changes to the caller's array don't alter the version; null means
            // no modifiers.
            Modifiers = (modifiers ?? new VersionModifier[0]).ToArray();
            IsValid = true;
        }

        /// <summary>
        /// Leaves IsValid false and Major, Minor and Patch at 0.
        /// </summary>
        private Version(string text)
        {
            m_text = text;
            Modifiers = new VersionModifier[0];
            // Leading whitespace is ignored here, so " dev-42" and "DEVbuild" both count; such
            // versions are still not valid.
            IsSpecialTestVersion = text.Trim().StartsWith(SpecialTestVersionPrefix, StringComparison.OrdinalIgnoreCase);
        }

        public int Major { get; }
        public int Minor { get; }
        public int Patch { get; }
        public IReadOnlyList<VersionModifier> Modifiers { get; }
        public bool IsValid { get; }
        public bool IsSpecialTestVersion { get; }

        public static Version Parse(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            var match = s_versionRegex.Match(text.Trim());
            if (!match.Success)
            {
                // Only the match uses the trimmed text; the invalid version keeps the text as
                // given.
                return new Version(text);
            }

            // patch starts at 0, so an "x" patch, which skips TryParse, stays 0.
            int major, minor, patch = 0;
            // TryParse fails on numbers beyond int range, e.g. a major of 99999999999, which gives
            // an invalid version rather than an exception.
            if (!int.TryParse(match.Groups["major"].Value, out major)
                || !int.TryParse(match.Groups["minor"].Value, out minor)
                || (match.Groups["patch"].Value != "x" && match.Groups["patch"].Value != "X" && !int.TryParse(match.Groups["patch"].Value, out patch)))
            {
                return new Version(text);
            }

            var modifiers = new List<VersionModifier>();
            for (var i = 0; i < match.Groups["modifier"].Captures.Count; i++)
            {
                // Relies on VersionModifier.TypeCode having members for alpha, beta and rc,
                // matched ignoring case; the regex allows no other type.
                var type = (VersionModifier.TypeCode)Enum.Parse(typeof(VersionModifier.TypeCode), match.Groups["type"].Captures[i].Value, true);
                int step;
                // A step too large for an int makes the whole text invalid.
                if (!int.TryParse(match.Groups["step"].Captures[i].Value, out step))
                {
                    return new Version(text);
                }
                modifiers.Add(new VersionModifier(type, step));
            }
            return new Version(major, minor, patch, modifiers.ToArray());
        }

        /// <summary>
        /// Whether this firmware is at least the required release: only major, minor and patch
        /// count, so a 5.1.0 beta fulfils 5.1.0. An invalid version fulfils nothing.
        /// </summary>
        public bool Fullfills(Version required)
        {
            if (required == null)
            {
                throw new ArgumentNullException(nameof(required));
            }
            if (IsSpecialTestVersion)
            {
                // With the flag off a dev build fulfils everything; with it on, it fulfils 4.x
                // requirements such as 4.16.0 but not Version5 or Version51.
                return !TreatSpecialTestVersionAs4x || required.Major < 5;
            }
            if (!IsValid)
            {
                return false;
            }
            // Modifiers are ignored and an "x" patch counts as 0, so 5.1.x fulfils 5.1.0 but not
            // 5.1.1.
            return CompareNumbers(this, required) >= 0;
        }

        private static int CompareNumbers(Version left, Version right)
        {
            var result = left.Major.CompareTo(right.Major);
            if (result == 0) result = left.Minor.CompareTo(right.Minor);
            if (result == 0) result = left.Patch.CompareTo(right.Patch);
            return result;
        }

        /// <summary>
        /// Invalid versions sort first and special test versions last, each by text. Among valid
        /// versions a pre-release sorts before its release: 4.16.0-beta1 &lt; 4.16.0.
        /// </summary>
        public int CompareTo(Version other)
        {
            if (other == null) return 1;
            // Ranks are 0 for invalid, 1 for valid and 2 for special test versions, and a
            // differing rank decides alone. Special test versions are not valid either, so two of
            // them are also ordered by text.
            var result = Rank.CompareTo(other.Rank);
            if (result != 0) return result;
            if (!IsValid) return string.CompareOrdinal(m_text, other.m_text);

            result = CompareNumbers(this, other);
            if (result != 0) return result;
            // When one side has no modifiers it is the release and sorts after: 4.16.0 against
            // 4.16.0-beta1 gives 1.CompareTo(0), i.e. greater, and both empty gives 0.
            if (Modifiers.Count == 0 || other.Modifiers.Count == 0)
            {
                return other.Modifiers.Count.CompareTo(Modifiers.Count);
            }
            // Otherwise modifiers compare pairwise, and if all the shared ones are equal the
            // longer list sorts after, so beta1 < beta1-rc1.
            for (var i = 0; i < Math.Min(Modifiers.Count, other.Modifiers.Count); i++)
            {
                result = Modifiers[i].CompareTo(other.Modifiers[i]);
                if (result != 0) return result;
            }
            return Modifiers.Count.CompareTo(other.Modifiers.Count);
        }

        private int Rank => IsValid ? 1 : IsSpecialTestVersion ? 2 : 0;

        public int CompareTo(object obj)
        {
            // Objects that aren't a Version become null, so this version sorts after them.
            return CompareTo(obj as Version);
        }

        public override string ToString()
        {
            if (m_text != null)
            {
                return m_text;
            }
            // Numeric versions rebuild their text as major.minor.patch followed by each modifier's
            // own text, all joined by "-"; an "x" patch prints as 0.
            return string.Join("-", new[] { string.Format("{0}.{1}.{2}", Major, Minor, Patch) }.Concat(Modifiers.Select(m => m.ToString())));
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Version);
        }

        public bool Equals(Version other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Equality is ordering equality: invalid versions are equal only with the same text,
            // and 4.16.x equals 4.16.0.
            return CompareTo(other) == 0;
        }

        public override int GetHashCode()
        {
            if (!IsValid)
            {
                // Invalid and special test versions hash their text, matching their ordinal text
                // comparison.
                return m_text.GetHashCode();
            }
            unchecked
            {
                // Unchecked, so the 397 multiply-xor chain wraps on overflow; it agrees with
                // CompareTo as far as VersionModifier's hash agrees with its comparison.
                return Modifiers.Aggregate(((Major * 397) ^ Minor) * 397 ^ Patch, (hash, m) => (hash * 397) ^ m.GetHashCode());
            }
        }

        public static bool operator ==(Version left, Version right)
        {
            // The static object.Equals handles nulls before calling the override.
            return Equals(left, right);
        }

        public static bool operator !=(Version left, Version right)
        {
            return !Equals(left, right);
        }
    }
}
