/*
 * Reads the VLAN configuration of a single vendor device. It also applies lists of configurations
 * to several devices in one call and returns a result for each device.
 */
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.Vlan;
using System.Collections.Generic;

namespace DorroZa.ApplicationServices.Vlan
{
    public interface IService
    {
        Task<DeviceConfiguration> GetConfiguration(IVendorDeviceNode device, CancellationToken cancellationToken);
        /// <summary>
        /// Unlike the read, this batch call takes no cancellation token.
        /// </summary>
        Task<IDictionary<IVendorDeviceNode, SetVlanConfigurationsResults>> ApplyConfigurations(IDictionary<IVendorDeviceNode, IList<Configuration>> configurations);
    }
}
