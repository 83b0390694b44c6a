/*
 * Abstract base for routing protocol results that pairs a device with its router settings. The
 * success and error results derive from it, and both properties are fixed at construction.
 */
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.Security.Hardening.Routing;

namespace DorroZa.Commands
{
    public abstract class SetDeviceRoutingProtocolsResult
    {
        protected SetDeviceRoutingProtocolsResult(INetworkNode device, RouterSettings routerSettings)
        {
            Device = device;
            RouterSettings = routerSettings;
        }

        public INetworkNode Device { get; }
        public RouterSettings RouterSettings { get; }

    }
}
