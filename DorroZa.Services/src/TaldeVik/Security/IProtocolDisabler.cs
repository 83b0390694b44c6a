using System.Collections.Generic;
using System.Threading;

namespace DorroZa.Services.TaldeVik.Security
{
    /// <summary>
    /// Turns off insecure management protocols on a device.
    /// </summary>
    public interface IProtocolDisabler
    {
        void DisableProtocols(IDeviceReference deviceReference, IEnumerable<InsecureProtocol> insecureProtocols, CancellationToken cancellationToken);
    }
}
