/*
 * Declares ICMP scanning of a list of addresses, discovery through a network adapter's address,
 * and listing a device's ports.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading;
using DorroZa.Common;

namespace DorroZa.Services
{
    public interface IDeviceScanner
    {
        IEnumerable<IcmpScannedDevice> IcmpScan(IEnumerable<IPAddress> addresses);

        IEnumerable<IpConfigScannedDevice> IpConfigScan(IPAddress networkAdapterAddress);

        IEnumerable<Port> GetPorts(IDeviceReference deviceReference, CancellationToken cancellationToken);
    }
}
