using System.Threading;

namespace DorroZa.Services.TaldeVik.Security.Hardening.Management
{
    /// <summary>
    /// Scans a device for insecure management settings; a failure comes back as an ErrorResponse.
    /// </summary>
    public interface IScannerService
    {
        DeviceVulnerabilityBase ScanDevice(IDeviceReference deviceReference, CancellationToken cancellationToken);
    }
}
