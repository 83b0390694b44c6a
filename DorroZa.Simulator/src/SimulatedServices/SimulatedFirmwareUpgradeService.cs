/*
 * Simulates firmware upgrades for two firmware families. The 5.x service completes at once and
 * changes nothing. The 4.x service runs on the thread pool inside a write transaction and walks
 * ten progress steps with random delays and a random chance of failure. It then sets the new
 * firmware version on the device whose VLAN interface address matches the URI host.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Services;
using DorroZa.Services.TaldeVik;
using Version = DorroZa.Common.Version;

namespace DorroZa.Simulator.SimulatedServices
{
    public class SimulatedTaldeVik5XFirmwareService : ITaldeVik5XFirmwareService
    {
        #region ITaldeVik5XFirmwareService Members

        public Task Upgrade(IDeviceReference deviceReference, Uri firmwareLocation, bool primary, CancellationToken cancellationToken)
        {
            return Task.CompletedTask; // just pass TaldeVik 5.x firmware upgrades
        }

        #endregion
    }

    public class SimulatedTaldeVik4XFirmwareService : ITaldeVik4XFirmwareService
    {
        private readonly ISimulatorApplication m_simulatorApplication;
        private readonly Random m_random;

        public SimulatedTaldeVik4XFirmwareService(ISimulatorApplication simulatorApplication)
        {
            if (simulatorApplication == null)
            {
                throw new ArgumentNullException("simulatorApplication");
            }
            m_simulatorApplication = simulatorApplication;
            m_random = new Random();
        }

        #region ITaldeVik4XFirmwareService Members

        public Task Upgrade(Uri uri, FirmwareFile firmwareFile, string server, bool secondary, bool upload, string adminPassword, CancellationToken cancellationToken)
        {
            // Passes a no-op progress callback, so both overloads run the same simulation.
            return UpgradeWithObserver(uri, firmwareFile, server, secondary, upload, adminPassword, (_, __) => { }, cancellationToken);
        }

        public Task UpgradeWithObserver(Uri uri, FirmwareFile firmwareFile, string server, bool secondary, bool upload, string adminPassword, Action<long, long> uploadCallback, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                // The write transaction covers the whole simulated upload: ten delays of 100 to
                // 399 ms each, plus the version update.
                using (m_simulatorApplication.BeginWriteTransaction())
                {
                    SimulateUpgrade(uploadCallback, cancellationToken);

                    // The version is applied only when it is valid and the host parses as an IP
                    // address. A host name, or an address no VLAN interface matches, leaves the
                    // topology unchanged while the task still succeeds.
                    if (firmwareFile.Version != null && firmwareFile.Version.IsValid)
                    {
                        IPAddress address;
                        if (IPAddress.TryParse(uri.Host, out address)) // sometimes it is not an address but a host name
                        {
                            var device = m_simulatorApplication.Topology.Devices.FirstOrDefault(d => d.Vlans.Any(v => v.Interface != null && Equals(v.Interface.Address.IpAddress, address)));
                            if (device != null)
                            {
                                device.FirmwareVersion = firmwareFile.Version;
                            }
                        }
                    }
                }
            }, cancellationToken);
        }

        private void SimulateUpgrade(Action<long, long> uploadCallback, CancellationToken cancellationToken)
        {
            // Each of the ten steps fails when Next(0, 30) returns 0, a chance of 1 in 30, so a
            // full run succeeds about (29/30)^10 ≈ 71% of the time. Cancellation is checked before
            // each step and also ends the delay early, both by throwing.
            for (int i = 0; i < 10; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // One in 30 are chosen to fail
                if (m_random.Next(0, 30) == 0)
                {
                    throw new ApplicationException("Simulated failure.");
                }

                Task.Delay(TimeSpan.FromMilliseconds(m_random.Next(100, 400)), cancellationToken).Wait(cancellationToken);
                // Reports a fixed total of 10000 and progress (i + 1) * 1000, so after the third
                // step the callback receives (10000, 3000).
                uploadCallback(10 * 1000, (i + 1) * 1000);
            }
        }
        #endregion
    }
}
