/*
 * Declares a firmware upgrade that reports upload progress as two long counts and can be
 * cancelled.
 */
using System.Threading;

namespace DorroZa.Services.Talrono
{
    public interface IFirmwareService
    {
        void Upgrade(IDeviceReference deviceReference, FirmwareFile firmware, System.Action<long, long> uploadCallback, CancellationToken cancellationToken);
    }
}
