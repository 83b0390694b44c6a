/*
 * Reads and writes 802.1x port access settings across many devices at once. Each public method
 * builds one command per device, hands it to the command runner service, and waits for all of them
 * with Task.WhenAll. Reading returns a map from each device to its settings, and writing takes
 * such a map. A progress message is reported when work starts, and a null report follows in a
 * finally block. Commands are built with CancellationToken.None, so callers cannot cancel them.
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
using DorroZa.Services.TaldeVik.Security.PortAccess8021x;

namespace DorroZa.ApplicationServices.Security.PortAccess
{
    public class Service : IService
    {
        private readonly ILog m_log;

        private readonly DorroZa.Services.TaldeVik.Security.PortAccess8021x.IService m_portAccess8021XService;
        private readonly ICommandRunnerService m_commandRunnerService;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
        private readonly IStatusReporter m_statusReporter;

        /// <summary>
        /// Each dependency is checked in order, and the first null one throws ArgumentNullException
        /// naming it, so no instance exists with a missing collaborator.
        /// </summary>
        public Service(
            ILog log,
            DorroZa.Services.TaldeVik.Security.PortAccess8021x.IService portAccess8021XService,
            ICommandRunnerService commandRunnerService,
            IDeviceReferenceFactory deviceReferenceFactory,
            IStatusReporter statusReporter)
        {
            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }
            if (portAccess8021XService == null)
            {
                throw new ArgumentNullException(nameof(portAccess8021XService));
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
            m_portAccess8021XService = portAccess8021XService;
            m_commandRunnerService = commandRunnerService;
            m_deviceReferenceFactory = deviceReferenceFactory;
            m_statusReporter = statusReporter;
        }

        public async Task<IDictionary<IVendorDeviceNode, Settings>> Get8021XSettings(IEnumerable<IVendorDeviceNode> devices)
        {
            try
            {
                m_statusReporter.ReportProgress(new StatusProgressEvent("Getting 802.1x settings for devices."));
                // ToList starts every command once here; a lazy query would start them again each
                // time it is enumerated, once by WhenAll and once by ToDictionary.
                var subTasks = devices.Select(device => new
                {
                    Task = m_commandRunnerService.RunCommand(
                                device,
                                new GetPortAccess8021xSettingsCommand(device, m_log, m_portAccess8021XService, CancellationToken.None, m_deviceReferenceFactory)),
                    Device = device
                }).ToList();
                // If any command fails, await rethrows its exception and no dictionary is
                // returned; otherwise every Result read below is already complete and does not
                // block.
                await Task.WhenAll(subTasks.Select(t => t.Task));
                // A device listed twice in the input makes ToDictionary throw ArgumentException
                // after all of its commands have run.
                return subTasks.ToDictionary(t => t.Device, t => t.Task.Result);
            }
            finally
            {
                m_statusReporter.ReportProgress(null);
            }
        }

        public Task Set8021XSettings(IDictionary<IVendorDeviceNode, Settings> settingsPerDevice)
        {
            try
            {
                m_statusReporter.ReportProgress(new StatusProgressEvent("Setting 802.1x settings for devices."));
                // Not async: the combined task from Task.WhenAll is returned as is, and it faults
                // if any device's command fails.
                return Task.WhenAll(settingsPerDevice.Select(kvp => m_commandRunnerService.RunCommand(
                                kvp.Key,
                                new SetPortAccess8021xSettingsCommand(kvp.Key, kvp.Value, m_log, m_portAccess8021XService, CancellationToken.None, m_deviceReferenceFactory))));
            }
            finally
            {
                m_statusReporter.ReportProgress(null);
            }
        }
    }
}
