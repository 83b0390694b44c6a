/*
 * Describes the vendor's device catalogue. It resolves model strings to families, icons,
 * credentials, configuration file formats and capabilities. Most lookups take a model string.
 * DeviceIconName also takes the family and MAC address, which lets the result depend on more than
 * the model.
 */
using System.Collections.Generic;
using DorroZa.Common;

namespace VendorBranding
{
    public interface IDevices
    {
        string HostDeviceIconName { get; }
        string UnknownDeviceIconName { get; }
        string DeviceIconName(string model, string family, string mac);
        string ModelToFamily(string model);
        string[] SupportedFamilyStrings { get; }
        /// <summary>
        /// MAC prefixes that identify the vendor's own hardware, kept separate from the model-based
        /// IsVendorDevice check.
        /// </summary>
        IEnumerable<string> NativeMacPrefixes { get; }
        IEnumerable<DeviceDescription> DeviceDescriptions { get; }
        ICapabilities Capabilities { get; }
        /// <summary>
        /// Keyed by string. Callers must use the same key form the implementation uses to fill it.
        /// </summary>
        IDictionary<string, IDevicePortMap> DevicePortMaps { get; }
        bool IsVendorDevice(string model);
        bool IsOem(string model);
        bool IsRouterSwitch(string model);
        bool IsFenbeza(string model);
        bool IsTalrono(string model);
        string AdminUsername(string model);
        /// <summary>
        /// The password can vary with the firmware Version as well as the model, unlike
        /// AdminUsername.
        /// </summary>
        string AdminPassword(string model, Version version);
        IEnumerable<IConfigurationFileFormat> ConfigFileFormats { get; }
        IConfigurationFileFormat GetConfigFileFormat(string model);
    }
}
