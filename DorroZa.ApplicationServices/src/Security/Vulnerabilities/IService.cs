/*
 * Declares scanning vendor devices for vulnerabilities, which can be cancelled and returns a
 * sequence of findings. It also declares setting management policies for each device, with results
 * keyed by device.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Services.TaldeVik.Security.Hardening.Management;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Commands;

namespace DorroZa.ApplicationServices.Security.Vulnerabilities
{
    public interface IService
    {
        Task<IEnumerable<DeviceVulnerabilityBase>> ScanVulnerabilities(IEnumerable<IVendorDeviceNode> devices,
                                                                       CancellationToken cancellationToken);

        /// <summary>
        /// Takes no cancellation token, unlike the scan, so once started the policy writes cannot
        /// be cancelled through this call.
        /// </summary>
        Task<IDictionary<IVendorDeviceNode, SetManagementPolicyResult>> SetManagementPolicies(IDictionary<IVendorDeviceNode, ManagementPolicy> deviceManagementPolicies);
    }
}
