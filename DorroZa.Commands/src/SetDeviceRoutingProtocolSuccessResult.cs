/*
 * Routing protocol result for a device whose router settings were applied, adding nothing beyond
 * the device and settings held by the base class.
 */
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.Security.Hardening.Routing;

namespace DorroZa.Commands
{
    public class SetDeviceRoutingProtocolSuccessResult : SetDeviceRoutingProtocolsResult
    {
        public SetDeviceRoutingProtocolSuccessResult(INetworkNode device, RouterSettings routerSettings) : base(device, routerSettings)
        {
        }
    }
}
