using System.Threading;

namespace DorroZa.Services.TaldeVik.Security.PortAccess8021x;

/// <summary>
/// Reads and writes the 802.1X port access and RADIUS settings of a device.
/// </summary>
public interface IService
{
    void SetSettings(IDeviceReference deviceReference, CancellationToken cancellationToken, Settings settings);
    Settings GetSettings(IDeviceReference deviceReference, CancellationToken cancellationToken);
}
