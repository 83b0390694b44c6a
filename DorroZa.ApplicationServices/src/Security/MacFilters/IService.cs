/*
 * Declares scanning vendor devices with an optional delay, passing each intermediate result to a
 * callback, and returning a boolean. It also declares applying settings to Device objects; both
 * calls can be cancelled.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.Security.MacFilters
{
    public interface IService
    {
        Task<bool> Scan(IEnumerable<IVendorDeviceNode> devices, TimeSpan? delayTime, Action<ScannedDevice> onIntermediateResult, CancellationToken cancellationToken);
        Task Apply(IEnumerable<Device> devices, CancellationToken cancellationToken);
    }
}
