/*
 * Declares reading a vendor device's Ethernet port status, which can be cancelled, and applying
 * Ethernet configurations to many devices keyed by node.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.Eth;

namespace DorroZa.ApplicationServices.Ports.Ethernet
{
    public interface IService
    {
        Task<Status> GetStatus(IVendorDeviceNode device, CancellationToken cancellationToken);
        Task ApplyConfigurations(IDictionary<IVendorDeviceNode, Configuration> configurations);
    }
}
