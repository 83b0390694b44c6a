/*
 * Declares the Zeroconf library's resolution operations behind an interface: resolving hosts for
 * one or more protocols, listening for service announcements and browsing domains. By default
 * there are two retries with a 2000 ms delay between them, an optional callback per host or domain
 * found, and cancellation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Zeroconf;

namespace DorroZa.Services.Discovery.SdMdns
{
    public interface IZeroconfResolver
    {
        /// <summary>
        /// Setting bestInterface restricts resolution to a single interface.
        /// </summary>
        Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(IEnumerable<string> protocols, TimeSpan scanTime = default(TimeSpan), int retries = 2, int retryDelayMilliseconds = 2000, Action<IZeroconfHost> callback = null, bool bestInterface = false, CancellationToken cancellationToken = default(CancellationToken));
        Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(string protocol, TimeSpan scanTime = default(TimeSpan), int retries = 2, int retryDelayMilliseconds = 2000, Action<IZeroconfHost> callback = null, bool bestInterface = false, CancellationToken cancellationToken = default(CancellationToken));
        IObservable<ServiceAnnouncement> ListenForAnnouncementsAsync();
        Task<ILookup<string, string>> BrowseDomainsAsync(TimeSpan scanTime = default(TimeSpan), int retries = 2, int retryDelayMilliseconds = 2000, Action<string, string> callback = null, CancellationToken cancellationToken = default(CancellationToken));
    }
}
