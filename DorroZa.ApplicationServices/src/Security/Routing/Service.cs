/*
 * Scans devices for routing protocols and applies router settings to them, with one command per
 * device run through the command runner service. Both methods start all their commands, await
 * Task.WhenAll, and then read each task's Result, which is already complete. A progress message
 * brackets each call, with a null report in a finally block. Scans honour the caller's
 * cancellation token, while the set commands get CancellationToken.None.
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
using DorroZa.Services.TaldeVik.Security.Hardening.Routing;

namespace DorroZa.ApplicationServices.Security.Routing
{
    public class Service : IService
    {
        private readonly ILog m_log;
        private readonly IRouterDeviceService m_routerDeviceService;
        private readonly ICommandRunnerService m_commandRunnerService;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
        private readonly IStatusReporter m_statusReporter;

        /// <summary>
        /// Each argument is checked in turn, and the first null one throws ArgumentNullException
        /// with its name.
        /// </summary>
        public Service(ILog log, IRouterDeviceService routerDeviceService, ICommandRunnerService commandRunnerService, IDeviceReferenceFactory deviceReferenceFactory, IStatusReporter statusReporter)
        {
            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }
            if (routerDeviceService == null)
            {
                throw new ArgumentNullException(nameof(routerDeviceService));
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

            m_log = log;
            m_routerDeviceService = routerDeviceService;
            m_commandRunnerService = commandRunnerService;
            m_deviceReferenceFactory = deviceReferenceFactory;
            m_statusReporter = statusReporter;
        }

        public async Task<IList<DeviceVlanProtocolsResponseBase>> ScanProtocols(IEnumerable<IVendorDeviceNode> devices, CancellationToken cancellationToken)
        {
            // This report comes before the try block, so if it throws, the null report in finally
            // does not run.
            m_statusReporter.ReportProgress(new StatusProgressEvent("Scanning devices for routing protocols."));
            try
            {
                // ToList makes each command start exactly once; the same task list is awaited and
                // then read for results.
                List<Task<DeviceVlanProtocolsResponseBase>> taskList = devices.Select(device => m_commandRunnerService.RunCommand(
                    device,
                    new ScanDeviceRoutingProtocolsCommand(m_routerDeviceService, m_log, cancellationToken, device, m_deviceReferenceFactory))).ToList();
                await Task.WhenAll(taskList);
                // Results follow the order of the input devices, e.g. devices A, B, C give A's
                // response first; a failed command makes the await above throw instead.
                return taskList.Select(t => t.Result).ToList();
            }
            finally
            {
                m_statusReporter.ReportProgress(null);
            }
        }

        public async Task<IDictionary<IVendorDeviceNode, SetDeviceRoutingProtocolsResult>> SetProtocols(
            IDictionary<IVendorDeviceNode, RouterSettings> devicesWithVlans
            )
        {
            // Filled only after every command succeeds, so a caller never receives a partial map.
            var results = new Dictionary<IVendorDeviceNode, SetDeviceRoutingProtocolsResult>();
            try
            {
                m_statusReporter.ReportProgress(new StatusProgressEvent("Applying MD5 authentication on devices vlans."));
                // Each DeviceTask keeps a device with its running command so that results can be
                // keyed by device after the wait.
                List<DeviceTask> deviceTaskList = devicesWithVlans.Select(kvp => new DeviceTask()
                {
                    Device = kvp.Key,
                    Task = m_commandRunnerService.RunCommand(
                        kvp.Key,
                        new SetDeviceRoutingProtocolsCommand(m_routerDeviceService, m_log, CancellationToken.None, kvp.Key, kvp.Value, m_deviceReferenceFactory))
                }).ToList();
                await Task.WhenAll(deviceTaskList.Select(dt => dt.Task));
                foreach (var deviceTask in deviceTaskList)
                {
                    // Result does not block here, because WhenAll above has already completed
                    // every task.
                    results.Add(deviceTask.Device, deviceTask.Task.Result);
                }
                return results;
            }
            finally
            {
                m_statusReporter.ReportProgress(null);
            }
        }

        /// <summary>
        /// Named pairing of a device with its set-protocols task, used where the other services use
        /// anonymous types.
        /// </summary>
        private class DeviceTask
        {
            public Task<SetDeviceRoutingProtocolsResult> Task { get; set; }
            public IVendorDeviceNode Device { get; set; }
        }
    }
}
