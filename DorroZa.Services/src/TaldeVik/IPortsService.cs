using System.Collections.Generic;
using System.Threading;
using DorroZa.Common;

namespace DorroZa.Services.TaldeVik
{
    /// <summary>
    /// Reads the enabled and link state of every port of a device.
    /// </summary>
    public interface IPortsService
    {
        IDictionary<SingleTaldeVikPortName, PortStatus> GetPortStatuses(IDeviceReference deviceReference, CancellationToken cancellationToken);
    }
}
