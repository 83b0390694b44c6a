/*
 * Wraps a device node and its configuration baseline for display. Hostname, Location and IPAddress
 * are read from the device on every access, so they follow the node rather than a copy taken at
 * construction. Apply passes straight through to the configuration baseline.
 */
using System;
using System.Net;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.ConfigurationBaselines
{
    /// <summary>
    /// One device in the Baselines list, with the backups it can take as baseline.
    /// </summary>
    public class DeviceBaseline : IDeviceBaseline
    {
        public DeviceBaseline(IVendorDeviceNode device, IConfigurationBaseline configurationBaseline)
        {
            if (device == null) throw new ArgumentNullException(nameof(device));
            if (configurationBaseline == null) throw new ArgumentNullException(nameof(configurationBaseline));

            Device = device;
            ConfigurationBaseline = configurationBaseline;
        }

        public string Hostname => Device.Hostname;
        public string Location => Device.Location;
        public IPAddress IPAddress => Device.IPAddress;
        public IVendorDeviceNode Device { get; }

        public IConfigurationBaseline ConfigurationBaseline { get; }

        public void Apply()
        {
            ConfigurationBaseline.Apply();
        }
    }
}
