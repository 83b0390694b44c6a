using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.ApplicationServices;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels
{
    /// <summary>
    /// One device found by the search, with the device properties the search words matched.
    /// </summary>
    public class SearchResultItem
    {
        public SearchResultItem(DeviceMatch match)
        {
            if (match == null) throw new ArgumentNullException(nameof(match));

            Device = match.Device;
            Matches = match.Matches ?? new DeviceMatch.PropertyMatch[0];
        }

        public IDeviceNode Device { get; }

        public IEnumerable<DeviceMatch.PropertyMatch> Matches { get; }

        /// <summary>
        /// The host name, or the IP address for a device without one.
        /// </summary>
        public string Name => string.IsNullOrEmpty(Device.Hostname) ? Device.IPAddress?.ToString() ?? "" : Device.Hostname;

        /// <summary>
        /// Each matched property once, for example "Ip: 10.0.0.1, Model: RedFox".
        /// </summary>
        public string MatchDescription => string.Join(", ", Matches.GroupBy(m => m.Property)
                                                                   .Select(g => $"{g.Key}: {g.First().PropertyStringValue}"));

        public override string ToString()
        {
            return $"{Name} ({MatchDescription})";
        }
    }
}
