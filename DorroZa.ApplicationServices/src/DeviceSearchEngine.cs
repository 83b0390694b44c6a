/*
 * Searches every device node in a project's physical network for a free-text term, returning one
 * DeviceMatch per device that matches. The term is split into whitespace-separated words, and each
 * word is tested against eleven property texts obtained through DeviceMatch.GetPropertyText. A
 * device qualifies only if every word hits at least one property. Its result then lists every
 * property hit for every word, each with the start index and length used for highlighting. Prefix,
 * Substring and exact matching share a single comparison routine, which is ordinal and optionally
 * ignores case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.ApplicationServices
{
    /// <summary>
    /// Search through a network of devices for devices that match some criteria.
    /// </summary>
    public class DeviceSearchEngine : IDeviceSearchEngine
    {
        /// <summary>
        /// Search the given project for devices whose properties match the given search term.
        /// </summary>
        /// <param name="project">The project to be searched.</param>
        /// <param name="searchTerm">The term to be searched for.</param>
        /// <param name="caseSensitive">Whether the search should be case sensitive.</param>
        /// <param name="matchMode">How to match the search term with other strings.</param>
        /// <returns>A set of search results.</returns>
        public IEnumerable<DeviceMatch> Find(IProject project, string searchTerm, bool caseSensitive = false, MatchMode matchMode = MatchMode.Substring)
        {
            // Deferred LINQ query: devices are matched when the result is enumerated, and again on
            // each further enumeration. Non-device nodes are skipped by OfType.
            return project.PhysicalNetwork.Nodes
                .OfType<IDeviceNode>()
                .Select(d => MatchDevice(d, searchTerm, caseSensitive, matchMode))
                .Where(m => m != null);
        }

        /// <summary>
        /// Turns an empty match list into null so Find can filter out non-matching devices.
        /// </summary>
        private DeviceMatch MatchDevice(IDeviceNode device, string searchTerm, bool caseSensitive, MatchMode matchMode)
        {
            DeviceMatch.PropertyMatch[] matchedProperties = MatchProperties(device, searchTerm, caseSensitive, matchMode).ToArray();

            // Also reached for an empty or whitespace-only search term, because MatchProperties
            // then returns an empty list, so no device matches.
            if (matchedProperties.Length == 0)
            {
                return null;
            }

            return new DeviceMatch
            {
                Device = device,
                Matches = matchedProperties
            };
        }

        /// <summary>
        /// Returns all property hits when every word matched, otherwise an empty list. With no
        /// words, 0 == 0 passes but the list is empty.
        /// </summary>
        private IEnumerable<DeviceMatch.PropertyMatch> MatchProperties(IDeviceNode device, string searchTerm, bool caseSensitive, MatchMode matchMode)
        {
            // For a device to be considered a match, all the words that make up the search term
            // have to match against some property of a device.  E.g. searching for "nova 709" 
            // means that "nova" and "709" both need to match against at least one of the properties
            // of the candidate device.
            string[] words = searchTerm.Split(new[] {' ', '\t', '\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);

            // If all words match, then the collection of matches is the whole set of matching
            // device properties.
            var matches = new List<DeviceMatch.PropertyMatch>();
            // Counts words that hit at least one property. A word hitting several properties still
            // counts once, but adds one PropertyMatch per property hit.
            int matchedWordCount = 0;

            // Duplicate words are processed separately, so searching "a a" yields each hit twice.
            foreach (string searchWord in words)
            {
                bool isWordMatched = false;

                DeviceMatch.PropertyMatch match = MatchStringProperty(
                    DeviceMatch.Property.Mac,
                    device,
                    searchWord,
                    caseSensitive,
                    matchMode);

                if (match != null)
                {
                    matches.Add(match);
                    isWordMatched = true;
                }

                match = MatchStringProperty(
                    DeviceMatch.Property.Ip,
                    device,
                    searchWord,
                    caseSensitive,
                    matchMode);

                if (match != null)
                {
                    matches.Add(match);
                    isWordMatched = true;
                }

                match = MatchStringProperty(
                    DeviceMatch.Property.Family,
                    device,
                    searchWord,
                    caseSensitive,
                    matchMode);
                if (match != null)
                {
                    matches.Add(match);
                    isWordMatched = true;
                }

                match = MatchStringProperty(
                    DeviceMatch.Property.Model,
                    device,
                    searchWord,
                    caseSensitive,
                    matchMode);
                if (match != null)
                {
                    matches.Add(match);
                    isWordMatched = true;
                }

                match = MatchStringProperty(
                    DeviceMatch.Property.Firmware,
                    device,
                    searchWord,
                    caseSensitive,
                    matchMode);
                if (match != null)
                {
                    matches.Add(match);
                    isWordMatched = true;
                }

                match = MatchStringProperty(
                    DeviceMatch.Property.BackupFirmware,
                    device,
                    searchWord,
                    caseSensitive,
                    matchMode);
                if (match != null)
                {
                    matches.Add(match);
                    isWordMatched = true;
                }

                match = MatchStringProperty(
                    DeviceMatch.Property.SerialNumber,
                    device,
                    searchWord,
                    caseSensitive,
                    matchMode);
                if (match != null)
                {
                    matches.Add(match);
                    isWordMatched = true;
                }

                match = MatchStringProperty(
                    DeviceMatch.Property.Hostname,
                    device,
                    searchWord,
                    caseSensitive,
                    matchMode);
                if (match != null)
                {
                    matches.Add(match);
                    isWordMatched = true;
                }

                // DefaultGateway is checked before Location, unlike the enum order, so matches
                // appear in this checking order.
                match = MatchStringProperty(
                    DeviceMatch.Property.DefaultGateway,
                    device,
                    searchWord,
                    caseSensitive,
                    matchMode);
                if (match != null)
                {
                    matches.Add(match);
                    isWordMatched = true;
                }

                match = MatchStringProperty(
                    DeviceMatch.Property.Location,
                    device,
                    searchWord,
                    caseSensitive,
                    matchMode);
                if (match != null)
                {
                    matches.Add(match);
                    isWordMatched = true;
                }

                match = MatchStringProperty(
                    DeviceMatch.Property.Netmask,
                    device,
                    searchWord,
                    caseSensitive,
                    matchMode);
                if (match != null)
                {
                    matches.Add(match);
                    isWordMatched = true;
                }

                if (isWordMatched)
                {
                    matchedWordCount++;
                }
            }

            // For example, "nova 709" against Model "Nova-709" in case-insensitive Substring mode
            // gives two hits, at index 0 length 4 and at index 5 length 3, so both words count and
            // the device matches.
            if (matchedWordCount == words.Length)
            {
                return matches;
            }

            // No match
            return new List<DeviceMatch.PropertyMatch>();
        }

        /// <summary>
        /// Returns at most one hit per property per word. Only the first occurrence is reported in
        /// Substring mode.
        /// </summary>
        private DeviceMatch.PropertyMatch MatchStringProperty(DeviceMatch.Property property, IDeviceNode device, string searchTerm, bool caseSensitive, MatchMode matchMode)
        {
            string propertyText = DeviceMatch.GetPropertyText(device, property);

            // Properties that are missing or blank, returned as "" by GetPropertyText, never
            // match.
            if (string.IsNullOrEmpty(propertyText))
            {
                return null;
            }

            if (matchMode == MatchMode.Prefix)
            {
                if (searchTerm.Length <= propertyText.Length)
                {
                    string compareText = propertyText.Substring(0, searchTerm.Length);

                    if (string.Equals(searchTerm, compareText, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
                    {
                        return new DeviceMatch.PropertyMatch
                        {
                            Property = property,
                            PropertyStringValue = propertyText,
                            StartIndex = 0,
                            Length = searchTerm.Length
                        };
                    }
                }
            }
            else if (matchMode == MatchMode.Substring)
            {
                int index = propertyText.IndexOf(
                    searchTerm,
                    caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);

                if (index >= 0)
                {
                    return new DeviceMatch.PropertyMatch
                    {
                        Property = property,
                        PropertyStringValue = propertyText,
                        StartIndex = index,
                        Length = searchTerm.Length
                    };
                }
            }
            else
            {
                // Any mode other than Prefix and Substring is treated as a whole-value
                // comparison.
                if (string.Equals(propertyText, searchTerm, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
                {
                    return new DeviceMatch.PropertyMatch
                    {
                        Property = property,
                        PropertyStringValue = propertyText,
                        StartIndex = 0,
                        Length = searchTerm.Length
                    };
                }
            }

            // Reached when the selected mode finds no hit in this property.
            return null;
        }
    }
}
