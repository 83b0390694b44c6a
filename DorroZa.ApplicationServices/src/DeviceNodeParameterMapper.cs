using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.DataAccess.Settings;
using DorroZa.Models.PhysicalNetwork;
using VendorBranding;

namespace DorroZa.ApplicationServices
{
    /// <summary>
    /// Service to map substitute parameters in format string's like the one we're using
    /// when connecting to devices.
    /// </summary>
    public class DeviceNodeParameterMapper : IDeviceNodeParameterMapper
    {
        private readonly IAppSettings m_appSettings;
        private readonly IVendor m_vendor;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceNodeParameterMapper" /> class.
        /// </summary>
        /// <param name="appSettings">The app settings.</param>
        /// <param name="vendor">Vendor information.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when either <paramref name="appSettings" /> or <paramref name="vendor" /> are null.
        /// </exception>
        public DeviceNodeParameterMapper(IAppSettings appSettings, IVendor vendor)
        {
            if (appSettings == null) throw new System.ArgumentNullException("appSettings");
            if (vendor == null) throw new System.ArgumentNullException("vendor");

            m_appSettings = appSettings;
            m_vendor = vendor;
        }

        /// <summary>
        /// Map the given input string to a concrete output string, replacing any
        /// substitute parameters for a particular device node.
        /// </summary>
        /// <param name="input">The string to be mapped.</param>
        /// <param name="target">The device node with which to map the input string.</param>
        /// <returns>The mapped strind.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when either <paramref name="input" /> or <paramref name="target" /> are null.
        /// </exception>
        public string Map(string input, IDeviceNode target)
        {
            if (input == null) throw new ArgumentNullException(nameof(input));
            if (target == null) throw new ArgumentNullException(nameof(target));

            // Rebuilt on each call so the lambdas read the current settings and the given device
            // every time.
            var dict = new Dictionary<string, Func<IDeviceNode, string>>
            {
                { "%a", n => n.IPAddress.ToString() },
                { "%u", n => m_vendor.Devices.AdminUsername(target.Model) },
                { "%ssh_client", n => m_appSettings.SshClientPath },
                { "%ssh_params", n => m_appSettings.SshClientParams },
            };

            // Replacements are applied in sequence on the running result, so text inserted by one
            // key is scanned again by the later keys. Every key is evaluated even if it does not
            // occur in the input.
            return dict.Aggregate(input, (current, kvp) =>
                current.Replace(kvp.Key, kvp.Value(target)));
        }
    }
}
