/*
 * Checks that the mDNS device scanner turns resolver records into scanned devices without losing
 * any, both from a one-off scan and from live announcements. A fake resolver returns the same
 * three hosts for every scan and exposes a subject that the test pushes announcements into. Each
 * host registers itself as its only service, so its TXT properties reach the scanner. The same
 * assertions run over both device lists, so the two paths must agree on every field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Common;
using DorroZa.Services.Discovery.SdMdns;
using Xunit;
using Zeroconf;

namespace DorroZa.Tests.Services
{
    public class SdMdnsDeviceScannerTests
    {
        /// <summary>
        /// A full version 1 record, one without chassis and version keys, and one with a txtvers
        /// that is no number.
        /// </summary>
        private static readonly IZeroconfHost[] s_hosts =
        {
            new Host("10.0.0.1", "sw-1", ("txtvers", "1"), ("model", "V-212"), ("chassis", "00:11:B4:01:00:00"), ("ver-pri", "5.4.0"), ("ver-sec", "5.0.")),
            new Host("10.0.0.2", "sw-2", ("txtvers", "1"), ("model", "V-212")),
            new Host("10.0.0.3", "sw-3", ("txtvers", "one"), ("model", "V-212")),
        };

        [Fact]
        public void A_record_without_chassis_or_version_or_with_an_odd_txtvers_loses_no_device_of_a_scan_or_of_the_announcements()
        {
            var resolver = new Resolver();
            var scanner = new DeviceScanner(resolver);
            var announced = new List<ScannedDevice>();

            // The resolver returns a task that has already completed, so blocking on Result does
            // not wait.
            var scanned = scanner.ScanAsync(CancellationToken.None).Result.ToList();
            // A Subject delivers each OnNext synchronously, so the test relies on the scanner
            // handling all three announcements before the subscription is disposed.
            using (scanner.ListenForAnnouncements(announced.Add))
            {
                foreach (var host in s_hosts)
                    resolver.Announcements.OnNext(new ServiceAnnouncement(host));
            }

            foreach (var devices in new[] { scanned, announced })
            {
                // Order is kept and all three hosts appear, including the one whose txtvers is not
                // a number.
                Assert.Equal(new[] { "sw-1", "sw-2", "sw-3" }, devices.Select(d => d.Hostname));
                Assert.Equal(new MacAddress("00:11:B4:01:00:00"), devices[0].BaseMac);
                // The backup version text 5.0. in the record is expected back as 5.0.0.
                Assert.Equal(new[] { "5.4.0", "5.0.0" }, new[] { devices[0].FirmwareVersion.ToString(), devices[0].FirmwareBackupVersion.ToString() });
                Assert.Equal("V-212", devices[1].Model);
                // sw-2 has no chassis or version keys, so its MAC and firmware stay null, yet its
                // model is still read.
                Assert.Null(devices[1].BaseMac);
                Assert.Null(devices[1].FirmwareVersion);
                // sw-3 carries a model key, but with txtvers set to one its model is expected to
                // stay null.
                Assert.Null(devices[2].Model);
            }
        }

        /// <summary>
        /// The mDNS resolver's stand-in: every scan finds the hosts above, and announcements are
        /// pushed by the test.
        /// </summary>
        private sealed class Resolver : IZeroconfResolver
        {
            /// <summary>
            /// The test pushes announcements here; the scanner's subscription sees only what is
            /// sent while it is attached.
            /// </summary>
            public Subject<ServiceAnnouncement> Announcements { get; } = new Subject<ServiceAnnouncement>();

            /// <summary>
            /// Every scan ignores its protocols, timing, retries and callback, and returns the
            /// shared hosts.
            /// </summary>
            public Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(IEnumerable<string> protocols, TimeSpan scanTime = default(TimeSpan), int retries = 2, int retryDelayMilliseconds = 2000, Action<IZeroconfHost> callback = null, bool bestInterface = false, CancellationToken cancellationToken = default(CancellationToken)) =>
                Task.FromResult<IReadOnlyList<IZeroconfHost>>(s_hosts);

            /// <summary>
            /// The single-protocol overload forwards to the list overload, so both give the same
            /// answer.
            /// </summary>
            public Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(string protocol, TimeSpan scanTime = default(TimeSpan), int retries = 2, int retryDelayMilliseconds = 2000, Action<IZeroconfHost> callback = null, bool bestInterface = false, CancellationToken cancellationToken = default(CancellationToken)) =>
                ResolveAsync(new[] { protocol }, scanTime, retries, retryDelayMilliseconds, callback, bestInterface, cancellationToken);

            public IObservable<ServiceAnnouncement> ListenForAnnouncementsAsync() => Announcements;

            /// <summary>
            /// Browsing domains throws, so a scanner that called it would fail the test.
            /// </summary>
            public Task<ILookup<string, string>> BrowseDomainsAsync(TimeSpan scanTime = default(TimeSpan), int retries = 2, int retryDelayMilliseconds = 2000, Action<string, string> callback = null, CancellationToken cancellationToken = default(CancellationToken)) =>
                throw new NotSupportedException();
        }

        /// <summary>
        /// Each instance plays both the host and its only service, so the single dictionary built
        /// in the constructor is what the scanner finds under the service key.
        /// </summary>
        private sealed class Host : IZeroconfHost, IService
        {
            public Host(string address, string name, params (string Key, string Value)[] properties)
            {
                IPAddress = address;
                DisplayName = name;
                // The key/value pairs become one dictionary, the only entry of the properties
                // list; a repeated key would make ToDictionary throw.
                Properties = new[] { (IReadOnlyDictionary<string, string>)properties.ToDictionary(p => p.Key, p => p.Value) };
                // The host registers itself as the service under _switch._tcp.local..
                Services = new Dictionary<string, IService> { { "_switch._tcp.local.", this } };
            }

            public string DisplayName { get; }
            public string IPAddress { get; }
            public IReadOnlyDictionary<string, IService> Services { get; }
            /// <summary>
            /// Name and display name return the same value.
            /// </summary>
            public string Name => DisplayName;
            public int Port => 0;
            public IReadOnlyList<IReadOnlyDictionary<string, string>> Properties { get; }
        }
    }
}
