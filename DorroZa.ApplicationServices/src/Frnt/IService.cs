/*
 * Declares reading a vendor device's FRNT status, which can be cancelled, and applying per-device
 * FRNT configurations within a network without a cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.Frnt;

namespace DorroZa.ApplicationServices.Frnt
{
    public interface IService
    {
        Task<Status> GetStatus(IVendorDeviceNode device, CancellationToken cancellationToken);

        Task ApplyConfigurations(INetwork network,
            IDictionary<IVendorDeviceNode, Configuration> configurations);
    }
}
