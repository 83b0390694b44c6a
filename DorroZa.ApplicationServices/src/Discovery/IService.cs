/*
 * Declares three ways to discover nodes on a network: an IP-config scan through a CIDR interface
 * address, an ICMP scan of given addresses, and an mDNS scan. Each scan can be cancelled and
 * returns a read-only list of nodes.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Common;

namespace DorroZa.ApplicationServices.Discovery
{
    public interface IService
    {
        Task<IReadOnlyList<INetworkNode>> ScanIpConfig(INetwork network, CidrAddress interfaceAddress, CancellationToken cancellationToken);
        Task<IReadOnlyList<INetworkNode>> ScanIcmp(INetwork network, IEnumerable<IPAddress> addresses, CancellationToken cancellationToken);
        Task<IReadOnlyList<INetworkNode>> ScanMdns(INetwork network, CancellationToken cancellationToken);
    }
}
