/*
 * Discovers switches advertised over mDNS under the "_switch._tcp.local." service type, either by
 * a one-off resolve or by a live announcement subscription. Both paths turn each host into a
 * ScannedDevice through MakeScannedDevice and then AttachVersion1Properties, so scanned and
 * announced devices come out with the same fields. Address and hostname come from the host itself,
 * and the remaining fields come from TXT properties of that service record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DorroZa.Common;
using Zeroconf;

namespace DorroZa.Services.Discovery.SdMdns
{
    public class DeviceScanner : IDeviceScanner
    {
        /// <summary>
        /// Sole source of hosts for both the resolve path and the announcement path.
        /// </summary>
        private readonly IZeroconfResolver m_zeroconfResolver;

        public DeviceScanner(IZeroconfResolver zeroconfResolver)
        {
            if (zeroconfResolver == null)
            {
                throw new ArgumentNullException(nameof(zeroconfResolver));
            }

            m_zeroconfResolver = zeroconfResolver;
        }

        public async Task<IEnumerable<ScannedDevice>> ScanAsync(CancellationToken cancellationToken)
        {
            // Only the service type and token are passed, so scan time, retries and retry delay
            // stay at the interface's declared defaults.
            var response = await m_zeroconfResolver.ResolveAsync("_switch._tcp.local.", cancellationToken: cancellationToken);

            // The projection is lazy: hosts are converted only when the caller enumerates the
            // result, so an unparsable address throws at that point, and each enumeration builds
            // fresh ScannedDevice objects.
            return response
                .Select(
                    r =>
                        new
                        {
                            ZeroconfHost = r,
                            Device = MakeScannedDevice(r),
                        })
                .Select(
                    record => 
                        AttachVersion1Properties(record.ZeroconfHost, record.Device));
        }

        /// <summary>
        /// Each announcement is converted the same way as a scan result and handed to the callback;
        /// disposing the returned subscription stops further callbacks.
        /// </summary>
        public IDisposable ListenForAnnouncements(Action<ScannedDevice> callback)
        {
            return m_zeroconfResolver
                .ListenForAnnouncementsAsync()
                .Select(sd => AttachVersion1Properties(sd.Host, MakeScannedDevice(sd.Host)))
                .Subscribe(callback);
        }

        private ScannedDevice MakeScannedDevice(IZeroconfHost host)
        {
            // IPAddress.Parse throws FormatException when the host's address string is not a valid
            // IPv4 or IPv6 address.
            return new ScannedDevice
            {
                IPAddress = IPAddress.Parse(host.IPAddress),
                Hostname = host.DisplayName,
            };
        }

        /// <summary>
        /// Extra TXT properties are read only when txtvers is exactly 1. A missing txtvers or
        /// another version leaves the device with just address and hostname. A non-numeric txtvers
        /// is treated like another version.
        /// </summary>
        private ScannedDevice AttachVersion1Properties(IZeroconfHost host, ScannedDevice device)
        {
            var version = GetProperty(host, "txtvers");
            if (version == null || !int.TryParse(version, out var parsedVersion) || parsedVersion != 1)
            {
                return device;
            }

            // These three are assigned unconditionally, so a version 1 record without one of the
            // keys sets that property to null.
            device.Location = GetProperty(host, "location");
            device.Model = GetProperty(host, "model");
            device.Family = GetProperty(host, "family");
            // These properties are parsed only when present, so a version 1 record missing chassis
            // or a version key leaves that property unset.
            var chassis = GetProperty(host, "chassis");
            if (chassis != null)
            {
                device.BaseMac = new MacAddress(chassis);
            }

            var primaryVersion = GetProperty(host, "ver-pri");
            if (primaryVersion != null)
            {
                // The raw value goes through FixUpNg first, so "5.0." is parsed as "5.0.0".
                device.FirmwareVersion = Common.Version.Parse(FixUpNg(primaryVersion));
            }

            var secondaryVersion = GetProperty(host, "ver-sec");
            if (secondaryVersion != null)
            {
                device.FirmwareBackupVersion = Common.Version.Parse(FixUpNg(secondaryVersion));
            }

            return device;
        }

        /// <summary>
        /// Reads a property from the host's switch service record only. The property bags are
        /// searched in order and the first bag holding the key wins, so a later duplicate is
        /// ignored. Returns null when the host has no such service or no bag has the key.
        /// </summary>
        private string GetProperty(IZeroconfHost host, string propertyName)
        {
            if (!host.Services.TryGetValue("_switch._tcp.local.", out var service))
            {
                return null;
            }

            foreach (var propertyBag in service.Properties)
            {
                if (propertyBag.TryGetValue(propertyName, out var propertyValue))
                {
                    return propertyValue;
                }
            }

            return null;
        }

        // SD-MDNS only supports major and minor version in the revision, but TaldeVik bundles the decimals with read revision.
        private string FixUpNg(string version)
        {
            // Only this exact string is rewritten; "5.0.1" or "5.1." pass through unchanged.
            if (version == "5.0.")
            {
                return "5.0.0";
            }

            return version;
        }
    }

    /// <summary>
    /// Mutable result record: IPAddress and Hostname are set for every scanned device, while the
    /// other properties stay null unless a version 1 TXT record supplies them.
    /// </summary>
    public class ScannedDevice
    {
        public IPAddress IPAddress { get; set; }
        public MacAddress BaseMac { get; set; }
        public string Hostname { get; set; }
        public string Location { get; set; }
        public string Model { get; set; }
        public string Family { get; set; }
        public Common.Version FirmwareVersion { get; set; }
        public Common.Version FirmwareBackupVersion { get; set; }
    }
}
