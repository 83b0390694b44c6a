using System;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices
{
    /// <summary>
    /// Properties to be displayed about device matches
    /// </summary>
    public class DeviceMatch
    {
        /// <summary>
        /// Properties to be displayed about device matches.
        /// </summary>
        public enum Property
        {
            /// <summary>
            /// Device MAC ID
            /// </summary>
            Mac,
            /// <summary>
            /// Device IP address
            /// </summary>
            Ip,
            /// <summary>
            /// Device family
            /// </summary>
            Family,
            /// <summary>
            /// Device model
            /// </summary>
            Model,
            /// <summary>
            /// Device firmware
            /// </summary>
            Firmware,
            /// <summary>
            /// Device backup firmware
            /// </summary>
            BackupFirmware,
            /// <summary>
            /// Device serial number
            /// </summary>
            SerialNumber,
            /// <summary>
            /// Device hostname
            /// </summary>
            Hostname,
            /// <summary>
            /// Device location
            /// </summary>
            Location,
            /// <summary>
            /// Device default gateway
            /// </summary>
            DefaultGateway,
            /// <summary>
            /// Device netmask
            /// </summary>
            Netmask,
        }

        /// <summary>
        /// Information about any matches in a particular property of a device.
        /// </summary>
        public class PropertyMatch
        {
            /// <summary>
            /// The property that holds the matching text.
            /// </summary>
            public Property Property { get; set; }
            /// <summary>
            /// The value of the property that holds matching text.
            /// </summary>
            public string PropertyStringValue { get; set; }
            /// <summary>
            /// The index where the match was found in the property text.
            /// </summary>
            public int StartIndex { get; set; }
            /// <summary>
            /// The length of the matching text.
            /// </summary>
            public int Length { get; set; }
        }

        /// <summary>
        /// The device that matched the search term.
        /// </summary>
        public IDeviceNode Device { get; set; }

        /// <summary>
        /// Information about matches in device properties.
        /// </summary>
        public PropertyMatch[] Matches { get; set; }

        /// <summary>
        /// Get the text in the given property for the given device.
        /// </summary>
        /// <returns>The text for the given property.</returns>
        /// <param name="device">Device.</param>
        /// <param name="property">The property for which to get the text.</param>
        public static string GetPropertyText(IDeviceNode device, Property property)
        {
            // Each member variable is given an empty string if it's null
            switch (property)
            {
                case Property.Mac:
                    // Every case maps a missing value to an empty string, so callers can always
                    // treat the result as non-null text.
                    return (null == device.ChassisId) ? "" : device.ChassisId.Value;
                case Property.Ip:
                    return (null == device.IPAddress) ? "" : device.IPAddress.ToString();
                case Property.Family:
                    return device.Family ?? "";
                case Property.Model:
                    return device.Model ?? "";
                case Property.Firmware:
                    return (null == device.FirmwareVersion) ? "" : device.FirmwareVersion.ToString();
                case Property.BackupFirmware:
                    // Backup firmware exists only on vendor device nodes; any other device reports
                    // an empty string.
                    return (device is IVendorDeviceNode)
                        ? ((null == ((IVendorDeviceNode)device).FirmwareBackupVersion)
                            ? ""
                            : ((IVendorDeviceNode)device).FirmwareBackupVersion.ToString())
                        : "";
                case Property.SerialNumber:
                    return device.SerialNumber ?? "";
                case Property.Hostname:
                    return device.Hostname ?? "";
                case Property.Location:
                    return device.Location ?? "";
                case Property.DefaultGateway:
                    return device.DefaultGateway != null ? device.DefaultGateway.ToString() : "";
                case Property.Netmask:
                    return device.Netmask != null ? device.Netmask.ToString() : "";
                // Guards against a new enum member added without a matching case here.
                default:
                    throw new ArgumentException(
                        $"Unknown DeviceMatch.Property: {property}",
                        "property");
            }
        }
    }
}
