/*
 * Declares setting a device's IP address and netmask asynchronously, with cancellation.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace DorroZa.Services.Talrono
{
    public interface IAddressService
    {
        Task SetAddressAsync(IDeviceReference device, IPAddress newIPAddress, IPAddress newNetmask, CancellationToken cancellationToken);
    }
}
