/*
 * Routing protocol result for a device whose router settings could not be applied, carrying an
 * error message alongside the device and settings held by the base result.
 */
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.Security.Hardening.Routing;

namespace DorroZa.Commands
{
    public class SetDeviceRoutingProtocolErrorResult : SetDeviceRoutingProtocolsResult
    {
        public SetDeviceRoutingProtocolErrorResult(INetworkNode device, RouterSettings routerSettings, string errorMessage) : base(device, routerSettings)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; }
    }
}
