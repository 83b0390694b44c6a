/*
 * Thin instance wrapper that forwards each call unchanged to the static Zeroconf library resolver,
 * so code written against IZeroconfResolver can be given another implementation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zeroconf;

namespace DorroZa.Services.Discovery.SdMdns
{
    public class ZeroconfResolver : IZeroconfResolver
    {
        /// <summary>
        /// Resolves several service types in one scan; every argument, including the declared
        /// defaults of two retries two seconds apart, is passed straight through.
        /// </summary>
        public Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(IEnumerable<string> protocols, TimeSpan scanTime = default, int retries = 2, int retryDelayMilliseconds = 2000, Action<IZeroconfHost> callback = null, bool bestInterface = false, CancellationToken cancellationToken = default)
        {
            return global::Zeroconf.ZeroconfResolver.ResolveAsync(protocols, scanTime, retries, retryDelayMilliseconds, callback, bestInterface, cancellationToken);
        }

        public Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(string protocol, TimeSpan scanTime = default, int retries = 2, int retryDelayMilliseconds = 2000, Action<IZeroconfHost> callback = null, bool bestInterface = false, CancellationToken cancellationToken = default)
        {
            return global::Zeroconf.ZeroconfResolver.ResolveAsync(protocol, scanTime, retries, retryDelayMilliseconds, callback, bestInterface, cancellationToken);
        }
        
        /// <summary>
        /// Returns the library's announcement observable as is; nothing is awaited here despite the
        /// name.
        /// </summary>
        public IObservable<ServiceAnnouncement> ListenForAnnouncementsAsync()
        {
            return global::Zeroconf.ZeroconfResolver.ListenForAnnouncementsAsync();
        }
        
        /// <summary>
        /// Forwards domain browsing to the library with the same arguments and defaults.
        /// </summary>
        public Task<ILookup<string,string>> BrowseDomainsAsync(TimeSpan scanTime = default, int retries = 2, int retryDelayMilliseconds = 2000, Action<string,string> callback = null, CancellationToken cancellationToken = default)
        {
            return global::Zeroconf.ZeroconfResolver.BrowseDomainsAsync(scanTime, retries, retryDelayMilliseconds, callback, cancellationToken);
        }
    }
}
