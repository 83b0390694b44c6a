/*
 * Serves device scans in the simulator by handing each request, with its cancellation token,
 * straight to the HardeningController given at construction, which produces the
 * DeviceVulnerabilityBase result.
 */
using System.Threading;
using DorroZa.Services;
using DorroZa.Services.TaldeVik.Security.Hardening.Management;

namespace DorroZa.Simulator.SimulatedServices
{
    public class SimulatedManagementScanner : IScannerService
    {
        private readonly HardeningController m_hardeningController;

        public SimulatedManagementScanner(HardeningController hardeningController)
        {
            m_hardeningController = hardeningController;
        }

        public DeviceVulnerabilityBase ScanDevice(IDeviceReference deviceReference, CancellationToken cancellationToken)
        {
            return m_hardeningController.ScanDevice(deviceReference, cancellationToken);
        }
    }
}
