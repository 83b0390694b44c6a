using System.Threading;

namespace DorroZa.Services.TaldeVik.Security.Hardening.Routing
{
    /// <summary>
    /// Reads and writes the routing protocol authentication of a device.
    /// </summary>
    public interface IRouterDeviceService
    {
        RouterSettings GetSettings(IDeviceReference deviceReference, CancellationToken cancellationToken);
        void SetSettings(IDeviceReference deviceReference, CancellationToken cancellationToken, RouterSettings routerSettings);
    }
}
