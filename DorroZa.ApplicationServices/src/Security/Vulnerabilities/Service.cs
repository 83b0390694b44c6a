/*
 * Scans devices for management hardening issues and applies management policies, with one command
 * per device run through the command runner service. Scans take the caller's cancellation token,
 * while policy commands, which use the protocol disabler and the admin password setter, get
 * CancellationToken.None. Both methods start every command, await Task.WhenAll, and then read the
 * completed results. Progress is reported at the start, and a null report in a finally block
 * follows whether or not a command throws.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Commands;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.Security;
using DorroZa.Services.TaldeVik.Security.Hardening.Management;

namespace DorroZa.ApplicationServices.Security.Vulnerabilities
{
    public class Service : IService
    {
        private readonly ILog m_log;
        private readonly IScannerService m_managementScanner;
        private readonly ICommandRunnerService m_commandRunnerService;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
        private readonly IStatusReporter m_statusReporter;
        private readonly IProtocolDisabler m_protocolDisabler;
        private readonly IAdminPasswordSetter m_adminPasswordSetter;

        /// <summary>
        /// All seven dependencies are checked in order, and the first null one throws
        /// ArgumentNullException naming that parameter.
        /// </summary>
        public Service(
            ILog log,
            IScannerService managementScanner,
            ICommandRunnerService commandRunnerService,
            IDeviceReferenceFactory deviceReferenceFactory,
            IStatusReporter statusReporter,
            IProtocolDisabler protocolDisabler,
            IAdminPasswordSetter adminPasswordSetter)
        {
            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }
            if (managementScanner == null)
            {
                throw new ArgumentNullException(nameof(managementScanner));
            }
            if (commandRunnerService == null)
            {
                throw new ArgumentNullException(nameof(commandRunnerService));
            }
            if (deviceReferenceFactory == null)
            {
                throw new ArgumentNullException(nameof(deviceReferenceFactory));
            }
            if (statusReporter == null)
            {
                throw new ArgumentNullException(nameof(statusReporter));
            }
            if (protocolDisabler == null)
            {
                throw new ArgumentNullException(nameof(protocolDisabler));
            }
            if (adminPasswordSetter == null)
            {
                throw new ArgumentNullException(nameof(adminPasswordSetter));
            }

            m_log = log;
            m_managementScanner = managementScanner;
            m_commandRunnerService = commandRunnerService;
            m_deviceReferenceFactory = deviceReferenceFactory;
            m_statusReporter = statusReporter;
            m_protocolDisabler = protocolDisabler;
            m_adminPasswordSetter = adminPasswordSetter;
        }

        public async Task<IEnumerable<DeviceVulnerabilityBase>> ScanVulnerabilities(IEnumerable<IVendorDeviceNode> devices, CancellationToken cancellationToken)
        {
            // ToDictionary throws ArgumentException on a repeated device here, before any scan
            // starts, and calls the reference factory once per device.
            var dict = devices.ToDictionary(device => device, device => m_deviceReferenceFactory.Create(device));

            try
            {
                m_statusReporter.ReportProgress(new StatusProgressEvent("Scanning devices for hardening issues."));
                // ToArray starts each scan once; a lazy query would launch fresh commands when
                // WhenAll enumerated it and again when the results were read.
                var subTasks = dict.Select(kvp => m_commandRunnerService.RunCommand(
                    kvp.Key,
                    new ScanDeviceVulnerabilitiesCommand(m_managementScanner, m_log, cancellationToken, kvp.Key, m_deviceReferenceFactory))).ToArray();
                // If any scan faults or is cancelled, await throws and no results are returned.
                await Task.WhenAll(subTasks);
                // The returned sequence is lazy but reads only finished tasks, so enumerating it
                // repeatedly runs no new scans.
                return subTasks.Select(t => t.Result);
            }
            finally
            {
                m_statusReporter.ReportProgress(null);
            }
        }

        public async Task<IDictionary<IVendorDeviceNode, SetManagementPolicyResult>> SetManagementPolicies(IDictionary<IVendorDeviceNode, ManagementPolicy> deviceManagementPolicies)
        {
            try
            {
                m_statusReporter.ReportProgress(new StatusProgressEvent("Applying management policies on devices."));
                // Each entry pairs a device with its running policy command so results can be
                // keyed by device afterwards; input keys are unique, so each device gets one
                // command.
                var subTasks = deviceManagementPolicies.Select(kvp => new
                {
                    Device = kvp.Key,
                    Task = m_commandRunnerService.RunCommand(
                        kvp.Key,
                        new SetManagementPolicyCommand(m_protocolDisabler, m_adminPasswordSetter, m_log, CancellationToken.None, kvp.Key, kvp.Value, m_deviceReferenceFactory))
                }).ToArray();
                await Task.WhenAll(subTasks.Select(t => t.Task));
                // Result is already available after WhenAll, e.g. two devices give a two-entry map
                // from each device to its SetManagementPolicyResult.
                return subTasks.ToDictionary(t => t.Device, t => t.Task.Result);
            }
            finally
            {
                // Runs after success or failure, so the start message is always followed by the
                // null report.
                m_statusReporter.ReportProgress(null);
            }
        }
    }
}
