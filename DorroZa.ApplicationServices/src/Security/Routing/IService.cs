/*
 * Declares scanning vendor devices for routing protocols, which can be cancelled and returns a
 * list of responses. It also declares setting router settings for each device, with results keyed
 * by device.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DorroZa.Commands;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.Security.Hardening.Routing;

namespace DorroZa.ApplicationServices.Security.Routing
{
    public interface IService
    {
        Task<IList<DeviceVlanProtocolsResponseBase>> ScanProtocols(IEnumerable<IVendorDeviceNode> devices,
                                                                   System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Takes no cancellation token, unlike the scan; its devicesWithVlans map carries
        /// RouterSettings for each device.
        /// </summary>
        Task<IDictionary<IVendorDeviceNode, SetDeviceRoutingProtocolsResult>> SetProtocols(
            IDictionary<IVendorDeviceNode, RouterSettings> devicesWithVlans);
    }
}
