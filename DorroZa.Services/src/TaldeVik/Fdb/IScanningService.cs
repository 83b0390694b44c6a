using System.Threading;

namespace DorroZa.Services.TaldeVik.Fdb;

/// <summary>
/// Reads the forwarding database and LLDP state of a device.
/// </summary>
public interface IScanningService
{
    ForwardingDatabaseDeviceInfo Scan(IDeviceReference deviceReference, CancellationToken cancellationToken);
    bool IsLldpEnabled(IDeviceReference deviceReference, CancellationToken cancellationToken);
}
