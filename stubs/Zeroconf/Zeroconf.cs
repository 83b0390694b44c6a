// Stand-in for the Zeroconf library (not served by NuGet): only the members DorroZa.Services calls
// (ZeroconfResolver.ResolveAsync/ListenForAnnouncementsAsync/BrowseDomainsAsync, IZeroconfHost,
// IService, ServiceAnnouncement), built on the mDNS client of Makaretu.Dns.Multicast.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Makaretu.Dns;

namespace Zeroconf
{
    public interface IService
    {
        string Name { get; }
        int Port { get; }
        IReadOnlyList<IReadOnlyDictionary<string, string>> Properties { get; }
    }

    public interface IZeroconfHost
    {
        string DisplayName { get; }
        string IPAddress { get; }
        IReadOnlyDictionary<string, IService> Services { get; }
    }

    public class ServiceAnnouncement
    {
        public ServiceAnnouncement(IZeroconfHost host) { Host = host; }
        public IZeroconfHost Host { get; }
    }

    internal class Service : IService
    {
        public string Name { get; set; }
        public int Port { get; set; }
        public List<IReadOnlyDictionary<string, string>> PropertyList { get; } = new List<IReadOnlyDictionary<string, string>>();
        public IReadOnlyList<IReadOnlyDictionary<string, string>> Properties => PropertyList;
    }

    internal class ZeroconfHost : IZeroconfHost
    {
        public string DisplayName { get; set; }
        public string IPAddress { get; set; }
        public Dictionary<string, IService> ServiceMap { get; } = new Dictionary<string, IService>();
        public IReadOnlyDictionary<string, IService> Services => ServiceMap;
    }

    public static class ZeroconfResolver
    {
        private static readonly TimeSpan DefaultScanTime = TimeSpan.FromSeconds(2);

        public static Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(string protocol, TimeSpan scanTime = default(TimeSpan), int retries = 2, int retryDelayMilliseconds = 2000, Action<IZeroconfHost> callback = null, bool bestInterface = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            return ResolveAsync(new[] { protocol }, scanTime, retries, retryDelayMilliseconds, callback, bestInterface, cancellationToken);
        }

        /// <summary>
        /// Queries PTR records of the protocols on all interfaces (bestInterface is not narrowed) and
        /// gathers the answers for scanTime; with no host found it tries again after retryDelayMilliseconds.
        /// </summary>
        public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(IEnumerable<string> protocols, TimeSpan scanTime = default(TimeSpan), int retries = 2, int retryDelayMilliseconds = 2000, Action<IZeroconfHost> callback = null, bool bestInterface = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            var names = protocols.Select(Normalize).ToList();
            IReadOnlyList<IZeroconfHost> hosts = new List<IZeroconfHost>();
            for (int attempt = 0; attempt <= retries && !cancellationToken.IsCancellationRequested; attempt++)
            {
                var records = await CollectAsync(names, DnsType.PTR, scanTime, cancellationToken).ConfigureAwait(false);
                hosts = BuildHosts(records, names);
                if (hosts.Count > 0) break;
                if (attempt < retries)
                    await Task.Delay(retryDelayMilliseconds, cancellationToken).ConfigureAwait(false);
            }
            // The callback runs only after the whole scan and any retries have finished, once for
            // each final host; the Zeroconf library calls it as each host answers during the scan.
            if (callback != null)
                foreach (var host in hosts) callback(host);
            return hosts;
        }

        /// <summary>
        /// Each subscription runs its own mDNS listener; every received answer that names a service
        /// instance becomes one announcement per host.
        /// </summary>
        public static IObservable<ServiceAnnouncement> ListenForAnnouncementsAsync()
        {
            return Observable.Create<ServiceAnnouncement>(observer =>
            {
                var mdns = new MulticastService();
                mdns.AnswerReceived += (s, e) =>
                {
                    var records = e.Message.Answers.Concat(e.Message.AdditionalRecords).ToList();
                    var services = records.OfType<PTRRecord>().Select(p => Normalize(p.Name.ToString())).Distinct().ToList();
                    foreach (var host in BuildHosts(records, services))
                        observer.OnNext(new ServiceAnnouncement(host));
                };
                mdns.Start();
                return () => { mdns.Stop(); mdns.Dispose(); };
            });
        }

        /// <summary>
        /// Lists the service types announced on the link: the lookup maps each service type to the
        /// addresses that announced it.
        /// </summary>
        public static async Task<ILookup<string, string>> BrowseDomainsAsync(TimeSpan scanTime = default(TimeSpan), int retries = 2, int retryDelayMilliseconds = 2000, Action<string, string> callback = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var found = new List<KeyValuePair<string, string>>();
            var mdns = new MulticastService();
            mdns.AnswerReceived += (s, e) =>
            {
                lock (found)
                    foreach (var ptr in e.Message.Answers.OfType<PTRRecord>())
                        found.Add(new KeyValuePair<string, string>(Normalize(ptr.DomainName.ToString()), e.RemoteEndPoint.Address.ToString()));
            };
            try
            {
                mdns.Start();
                for (int attempt = 0; attempt <= retries && found.Count == 0 && !cancellationToken.IsCancellationRequested; attempt++)
                {
                    if (attempt > 0) await Task.Delay(retryDelayMilliseconds, cancellationToken).ConfigureAwait(false);
                    mdns.SendQuery(ServiceDiscovery.ServiceName, DnsClass.IN, DnsType.PTR);
                    await Task.Delay(scanTime == TimeSpan.Zero ? DefaultScanTime : scanTime, cancellationToken).ConfigureAwait(false);
                }
            }
            finally
            {
                mdns.Stop();
                mdns.Dispose();
            }
            List<KeyValuePair<string, string>> result;
            lock (found) result = found.Distinct().ToList();
            if (callback != null)
                foreach (var pair in result) callback(pair.Key, pair.Value);
            return result.ToLookup(p => p.Key, p => p.Value);
        }

        private static async Task<List<ResourceRecord>> CollectAsync(IList<string> names, DnsType type, TimeSpan scanTime, CancellationToken cancellationToken)
        {
            var records = new List<ResourceRecord>();
            var mdns = new MulticastService();
            mdns.AnswerReceived += (s, e) =>
            {
                lock (records) records.AddRange(e.Message.Answers.Concat(e.Message.AdditionalRecords));
            };
            try
            {
                mdns.Start();
                foreach (var name in names)
                    mdns.SendQuery(name.TrimEnd('.'), DnsClass.IN, type);
                await Task.Delay(scanTime == TimeSpan.Zero ? DefaultScanTime : scanTime, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                mdns.Stop();
                mdns.Dispose();
            }
            lock (records) return records.ToList();
        }

        /// <summary>
        /// Joins PTR (service to instance), SRV (instance to target and port), TXT (instance
        /// properties) and A (target to address) records into one host per address.
        /// </summary>
        private static IReadOnlyList<IZeroconfHost> BuildHosts(IList<ResourceRecord> records, IList<string> serviceNames)
        {
            var hosts = new Dictionary<string, ZeroconfHost>();
            foreach (var ptr in records.OfType<PTRRecord>())
            {
                var serviceName = Normalize(ptr.Name.ToString());
                if (!serviceNames.Contains(serviceName)) continue;
                var instance = ptr.DomainName;
                var srv = records.OfType<SRVRecord>().FirstOrDefault(r => r.Name == instance);
                var target = srv?.Target;
                var address = records.OfType<ARecord>().FirstOrDefault(r => target != null && r.Name == target)?.Address;
                if (address == null) continue;

                var ip = address.ToString();
                if (!hosts.TryGetValue(ip, out var host))
                {
                    host = new ZeroconfHost { IPAddress = ip, DisplayName = instance.Labels.FirstOrDefault() ?? instance.ToString() };
                    hosts.Add(ip, host);
                }
                var service = new Service { Name = serviceName, Port = srv.Port };
                foreach (var txt in records.OfType<TXTRecord>().Where(r => r.Name == instance).Distinct())
                {
                    var properties = new Dictionary<string, string>();
                    foreach (var entry in txt.Strings)
                    {
                        var split = entry.IndexOf('=');
                        var key = split < 0 ? entry : entry.Substring(0, split);
                        if (!properties.ContainsKey(key))
                            properties.Add(key, split < 0 ? null : entry.Substring(split + 1));
                    }
                    service.PropertyList.Add(properties);
                }
                host.ServiceMap[serviceName] = service;
            }
            return hosts.Values.ToList();
        }

        private static string Normalize(string name)
        {
            return name.TrimEnd('.') + ".";
        }
    }
}
