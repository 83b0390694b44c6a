/*
 * Holds an immutable description of one device family: its sorted model names, an icon name and an
 * OEM flag.
 */
using System.Collections.Generic;

namespace VendorBranding
{
    public class DeviceDescription
    {
        public DeviceDescription(string family, IEnumerable<string> modelNames, string iconName, bool isOem)
        {
            Family = family;
            // Copies the input into a SortedSet. This drops duplicate names, orders them with the
            // default string comparer and throws ArgumentNullException if modelNames is null.
            ModelNames = new SortedSet<string>(modelNames);
            IconName = iconName;
            IsOem = isOem;
        }

        public string Family { get; }

        public ISet<string> ModelNames { get; }

        public string IconName { get; }
        public bool IsOem { get; }
    }
}
