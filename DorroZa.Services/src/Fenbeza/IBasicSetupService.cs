/*
 * Declares applying basic settings to a device: address, hostname, location and default gateway.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Common;

namespace DorroZa.Services.Fenbeza
{
    public interface IBasicSetupService
    {
        Task Set(IDeviceReference device, CidrAddress newAddress, string hostname, string location, IPAddress defaultGateway, CancellationToken cancellationToken);
    }
}
