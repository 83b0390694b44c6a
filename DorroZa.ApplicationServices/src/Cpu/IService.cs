/*
 * Declares reading a vendor device's CPU configuration, which can be cancelled, and applying
 * configurations to many devices keyed by node; the apply call takes no cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.CPU;

namespace DorroZa.ApplicationServices.Cpu
{
    public interface IService
    {
        Task<Configuration> GetConfiguration(IVendorDeviceNode device, CancellationToken cancellationToken);
        Task ApplyConfigurations(IDictionary<IVendorDeviceNode, Configuration> configurations);
    }
}
