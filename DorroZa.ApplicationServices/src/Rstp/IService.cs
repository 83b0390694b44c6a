/*
 * Declares reading a vendor device's RSTP status, which can be cancelled, and applying per-device
 * RSTP configurations within a network without a cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.Stp;

namespace DorroZa.ApplicationServices.Rstp
{
    public interface IService
    {
        Task<Status> GetStatus(IVendorDeviceNode device, CancellationToken cancellationToken);

        Task ApplyConfigurations(
            INetwork network,
            IDictionary<IVendorDeviceNode, Configuration> configurations);
    }
}
