/*
 * Simulates a device-discovery scanner over the simulator's topology. Each scan opens a read
 * transaction, keeps the topology devices that pass a vendor-and-firmware check, and copies each
 * into a ScannedDevice. The result comes back as an already completed task, so nothing runs
 * asynchronously and the cancellation token is never consulted. Listening for announcements yields
 * a subscription that does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VendorBranding;
using DorroZa.Services.Discovery.SdMdns;
using DorroZa.Simulator.Models;
using DorroZa.Common;

namespace DorroZa.Simulator.SimulatedServices
{
    /// <summary>
    /// Reports topology devices as discovery results; only vendor devices on firmware 5.0.0 or
    /// later answer.
    /// </summary>
    public class SimulatedSdMdnsDeviceScanner : IDeviceScanner
    {
        /// <summary>
        /// Supplies both the topology and the read transaction that must be held while reading it.
        /// </summary>
        private readonly ISimulatorApplication m_simulatorApplication;
        /// <summary>
        /// Decides which device models count as vendor devices for the filter.
        /// </summary>
        private readonly IVendor m_vendor;

        public SimulatedSdMdnsDeviceScanner(ISimulatorApplication simulatorApplication, IVendor vendor)
        {
            m_simulatorApplication = simulatorApplication;
            m_vendor = vendor;
        }

        public Task<IEnumerable<ScannedDevice>> ScanAsync(CancellationToken cancellationToken)
        {
            // Select is deferred, so the result is materialised before the read transaction
            // is disposed.
            using (m_simulatorApplication.BeginReadTransaction())
            {
                return Task.FromResult<IEnumerable<ScannedDevice>>(
                    m_simulatorApplication
                        .Topology
                        .Devices
                        .Where(SdMdnsRespondingDevice)
                        .Select(device =>
                            new ScannedDevice
                            {
                                IPAddress = device.Interfaces.FirstOrDefault()?.Address?.IpAddress,
                                BaseMac = device.BaseMac,
                                Hostname = device.Hostname,
                                Location = device.Location,
                                Family = device.Family,
                                Model = device.Model,
                                FirmwareVersion = device.FirmwareVersion
                            }).ToList());
            }
        }

        private bool SdMdnsRespondingDevice(Device device)
        {
            // Both checks must pass. The vendor check runs first, so the firmware comparison runs
            // only for vendor models, and it parses the threshold string anew each time.
            return m_vendor.Devices.IsVendorDevice(device.Model) && device.FirmwareVersion.Fullfills(Common.Version.Parse("5.0.0"));
        }

        public IDisposable ListenForAnnouncements(Action<ScannedDevice> callback)
        {
            // Announcements are never raised by the simulator; the returned subscription does
            // nothing on dispose.
            return new NullSubscription();
        }

        private class NullSubscription : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
