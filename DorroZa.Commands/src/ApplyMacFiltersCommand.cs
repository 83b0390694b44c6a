using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.Security.MacFilter;
using Port = DorroZa.Services.TaldeVik.Security.MacFilter.Port;

namespace DorroZa.Commands
{
    /// <summary>
    /// Represents a command for applying MAC filters to a device.
    /// </summary>
    public class ApplyMacFiltersCommand : CancellableCommand
    {
        private readonly IVendorDeviceNode m_device;
        private readonly Port[] m_ports;
        private readonly ILog m_log;
        private readonly IService m_macFilterApplicationService;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplyMacFiltersCommand"/> class.
        /// </summary>
        /// <param name="device">The node to target.</param>
        /// <param name="ports">The ports to be configured.</param>
        /// <param name="log">The logger.</param>
        /// <param name="externalCancellationToken">The command level cancellation token.</param>
        /// <param name="macFilterApplicationService">The service used to apply the MAC filter.</param>
        /// <param name="deviceReferenceFactory">The device reference factory.</param>
        public ApplyMacFiltersCommand(IVendorDeviceNode device, IEnumerable<Port> ports, ILog log, CancellationToken externalCancellationToken, IService macFilterApplicationService, IDeviceReferenceFactory deviceReferenceFactory) : base(externalCancellationToken)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }
            if (ports == null)
            {
                throw new ArgumentNullException(nameof(ports));
            }
            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }
            if (macFilterApplicationService == null)
            {
                throw new ArgumentNullException(nameof(macFilterApplicationService));
            }
            if (deviceReferenceFactory == null)
            {
                throw new ArgumentNullException(nameof(deviceReferenceFactory));
            }

            m_device = device;
            // The ports are snapshotted at construction, so ports added to the caller's collection
            // later are not configured.
            m_ports = ports.ToArray();
            m_log = log;
            m_macFilterApplicationService = macFilterApplicationService;
            m_deviceReferenceFactory = deviceReferenceFactory;
        }

        #region CancellableCommand implementation [overrides]

        /// <summary>
        /// Implements the application of the MAC filter.
        /// </summary>
        /// <param name="commandStatusReporter">The command status reporter.</param>
        protected override void DoExecute(ICommandStatusReporter commandStatusReporter)
        {
            try
            {
                // A progress value of -1 is used throughout this command, as it has no measurable
                // steps.
                commandStatusReporter.ReportProgress(-1, "Applying MAC filters...");

                // A new device reference is created on every execution rather than cached, so
                // repeated runs see current device settings.
                m_macFilterApplicationService.ApplyMacFilter(m_deviceReferenceFactory.Create(m_device), CancellationToken, m_ports);

                commandStatusReporter.ReportProgress(-1, "Finished applying MAC filters.");
            }
            catch (OperationCanceledException)
            {
                m_log.Debug("MAC filter application cancelled.");
            }
            catch (Exception e)
            {
                m_log.Error("MAC filter application failed", e);
                commandStatusReporter.ReportProgress(-1, $"Error applicating MAC filters: {e.Message}");
                // Other failures are reported to the status reporter and then rethrown so the
                // caller still sees the error.
                throw;
            }
        }

        #endregion
    }
}
