/*
 * Loads organization names from the embedded IEEE OUI text once per instance and answers which
 * organizations own a MAC address prefix. ParseData scans every "XX-XX-XX (hex) name" line with a
 * regex and builds a dictionary keyed by a MacAddress. The key's first three bytes are the prefix
 * and its last three are zero, and each key holds the distinct names listed for it. A lookup by
 * MacAddress uses the address's OuiAddress as the key, and the string overload builds such an
 * address from a colon-separated wildcard.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using DorroZa.Common;
using DorroZa.Services.Properties;

namespace DorroZa.Services
{
    /// <summary>
    /// OUI database, initialized from IEEE OUI text data.
    /// </summary>
    public class OuiDatabase : IOuiDatabase
    {
        /// <summary>
        /// Multiline makes ^ and $ anchor at each line of the resource; the org group may match
        /// nothing, which gives an empty name.
        /// </summary>
        private static readonly Regex s_entry = new Regex(
            @"^(?<oct1>[a-f0-9]{2})-(?<oct2>[a-f0-9]{2})-(?<oct3>[a-f0-9]{2})\s*\(hex\)\s*(?<org>.*)?$",
            RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);

        private readonly IDictionary<MacAddress, IList<string>> m_database;

        public OuiDatabase()
        {
            m_database = ParseData();
        }

        #region IOuiDatabase Members

        public IEnumerable<string> LookupOrganization(string macWildCard)
        {
            var mac = macWildCard.Split(':');
            // The wildcard needs four to six colon-separated parts, and only the first three are
            // parsed as hex. So "00:1A:2B:*" gives 00-1A-2B-00-00-00, while "00:1A:2B" is
            // rejected.
            if (mac.Length < 4 || mac.Length > 6)
            {
                throw new ArgumentException("Argument is not a valid mac address wildcard", nameof(macWildCard));
            }

            try
            {
                return LookupOrganization(new MacAddress(new[]
                {
                    byte.Parse(mac[0],  NumberStyles.HexNumber),
                    byte.Parse(mac[1],  NumberStyles.HexNumber),
                    byte.Parse(mac[2],  NumberStyles.HexNumber),
                    (byte)0,
                    (byte)0,
                    (byte)0
                }));
            }
            catch (FormatException)
            {
                throw new ArgumentException("Argument is not a valid mac address wildcard", nameof(macWildCard));
            }
        }

        public IEnumerable<string> LookupOrganization(MacAddress macAddress)
        {
            IList<string> companyName;
            if (m_database.TryGetValue(macAddress.OuiAddress, out companyName))
            {
                return companyName;
            }
            // An unknown prefix yields an empty sequence, never null.
            return new string[] { };
        }

        #endregion

        private IDictionary<MacAddress, IList<string>> ParseData()
        {
            var entries = new Dictionary<MacAddress, IList<string>>();
            // Only bytes 0 to 2 are ever written, so bytes 3 to 5 stay zero in every key.
            var ouiBytes = new byte[6];
            foreach (Match match in s_entry.Matches(Resources.oui))
            {
                var companyName = match.Groups["org"].Value.Trim();
                ouiBytes[0] = byte.Parse(match.Groups["oct1"].Value, NumberStyles.HexNumber);
                ouiBytes[1] = byte.Parse(match.Groups["oct2"].Value, NumberStyles.HexNumber);
                ouiBytes[2] = byte.Parse(match.Groups["oct3"].Value, NumberStyles.HexNumber);
                var ouiAddress = new MacAddress(ouiBytes);
                IList<string> names;
                if (!entries.TryGetValue(ouiAddress, out names))
                {
                    entries[ouiAddress] = names = new List<string>();
                }
                // A prefix listed more than once keeps each distinct name once; List.Contains
                // compares the names case-sensitively.
                if (!names.Contains(companyName))
                {
                    names.Add(companyName);
                }
            }
            return entries;
        }
    }
}
