/*
 * Judges one device's management security from two CLI reads, the service status per interface and
 * the SNMP configuration. It also compares the device's admin password with the vendor default for
 * its model and firmware. Each finding adds one Vulnerability in a fixed order, and the list is
 * wrapped in DeviceVulnerability. Any failure other than cancellation is returned as an
 * ErrorResponse, so the caller gets a result for the device instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Services.Cli;
using VendorBranding;

namespace DorroZa.Services.TaldeVik.Security.Hardening.Management
{
    /// <summary>
    /// Reads the management services of every VLAN interface and the SNMP settings through the CLI
    /// and reports each insecure one; the admin password is checked against the model's default.
    /// </summary>
    public class ScannerService : IScannerService
    {
        private readonly IInterpreterService m_interpreterService;
        private readonly IVendor m_vendor;

        public ScannerService(IInterpreterService interpreterService, IVendor vendor)
        {
            if (interpreterService == null)
            {
                throw new ArgumentNullException(nameof(interpreterService));
            }

            if (vendor == null)
            {
                throw new ArgumentNullException(nameof(vendor));
            }

            m_interpreterService = interpreterService;
            m_vendor = vendor;
        }

        public DeviceVulnerabilityBase ScanDevice(IDeviceReference deviceReference, CancellationToken cancellationToken)
        {
            try
            {
                // The two commands run one after the other on the same device, and either one
                // throwing ends the scan of this device with an ErrorResponse.
                var serviceStatuses = m_interpreterService.Execute(deviceReference, cancellationToken, () => new GetServiceStatus());
                var snmpConfiguration = m_interpreterService.Execute(deviceReference, cancellationToken, () => new GetSnmpConfiguration());

                // The statuses of all interfaces are merged and only Running mode counts, so a
                // service running on several interfaces is reported once.
                var running = new HashSet<Service>(serviceStatuses.Values.SelectMany(s => s).Where(s => s.Mode == ServiceMode.Running).Select(s => s.Service));
                var vulnerabilities = new List<Vulnerability>();

                // Plain string equality, so the stored password matches the default only when it
                // is identical, including case.
                if (deviceReference.AdminPassword == m_vendor.Devices.AdminPassword(deviceReference.Model, deviceReference.FirmwareVersion))
                    vulnerabilities.Add(Vulnerability.DefaultPassword);
                if (running.Contains(Service.Http))
                    vulnerabilities.Add(Vulnerability.Http);
                if (running.Contains(Service.Telnet))
                    vulnerabilities.Add(Vulnerability.Telnet);
                if (running.Contains(Service.IpConfig))
                    vulnerabilities.Add(Vulnerability.IpConfig);
                // A null configuration or an empty read-write community adds nothing.
                if (!string.IsNullOrEmpty(snmpConfiguration?.ReadWriteCommunity))
                    vulnerabilities.Add(Vulnerability.DefaultSnmpCommunity);

                return new DeviceVulnerability(deviceReference, vulnerabilities);
            }
            catch (Exception exception) when (!(exception is OperationCanceledException))
            {
                return new ErrorResponse(deviceReference, exception.Message);
            }
        }
    }
}
