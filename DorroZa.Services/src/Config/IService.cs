/*
 * Declares reading a device's running configuration as bytes and writing bytes back, both
 * asynchronous and cancellable.
 */
using System.Threading;
using System.Threading.Tasks;

namespace DorroZa.Services.Config
{
    public interface IService
    {
        Task<byte[]> GetRunningConfigurationAsync(IDeviceReference deviceReference, CancellationToken cancellationToken);
        Task SetRunningConfigurationAsync(IDeviceReference deviceReference, byte[] configurationFileContents, CancellationToken canncellationToken);
    }
}
