using System.Collections.Generic;
using System.Threading;

namespace DorroZa.Services.TaldeVik.Security.MacFilter;

/// <summary>
/// Applies MAC filters to the ports of a device and reads them back.
/// </summary>
public interface IService
{
    void ApplyMacFilter(IDeviceReference deviceReference, CancellationToken cancellationToken, IEnumerable<Port> ports);
    MacFilter GetMacFilterSettings(IDeviceReference deviceReference, CancellationToken cancellationToken);
}
