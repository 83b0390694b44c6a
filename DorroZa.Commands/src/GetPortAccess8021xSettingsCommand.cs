/*
 * Retrieves the 802.1x port access settings of a vendor device node through the port access
 * service and returns them as the command result. The start message is reported before the try
 * block, so it is shown even if creating the device reference fails. A single catch block handles
 * every exception. Cancellation passes through it untouched, while any other exception is logged,
 * reported and rethrown.
 */
using System;
using System.Threading;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.Security.PortAccess8021x;
using ILog = log4net.ILog;

namespace DorroZa.Commands
{
    public class GetPortAccess8021xSettingsCommand : CancellableCommand<Settings>
    {
        private readonly IVendorDeviceNode m_device;
        private readonly ILog m_log;
        private readonly IService m_portAccess8021XService;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;

        public GetPortAccess8021xSettingsCommand(IVendorDeviceNode device, ILog log, IService portAccess8021XService, CancellationToken externalCancellationToken, IDeviceReferenceFactory deviceReferenceFactory)
            : base(externalCancellationToken)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            if (portAccess8021XService == null)
            {
                throw new ArgumentNullException("portAccess8021XService");
            }

            if (deviceReferenceFactory == null)
            {
                throw new ArgumentNullException("deviceReferenceFactory");
            }

            m_device = device;
            m_log = log;
            m_portAccess8021XService = portAccess8021XService;
            m_deviceReferenceFactory = deviceReferenceFactory;
        }

        protected override Settings DoExecute(ICommandStatusReporter commandStatusReporter)
        {
            commandStatusReporter.ReportProgress(-1, "Getting 802.1x settings.");

            try
            {
                Settings getSettingsResponse = m_portAccess8021XService.GetSettings(m_deviceReferenceFactory.Create(m_device as IDeviceNode), CancellationToken);

                commandStatusReporter.ReportProgress(-1, "Finished getting 802.1x settings.");
                return getSettingsResponse;
            }
            catch (Exception ex)
            {
                // OperationCanceledException and its subclasses are rethrown before any logging,
                // so a cancelled run produces neither an error log entry nor a failure progress
                // message.
                if (ex is OperationCanceledException)
                {
                    throw;
                }

                m_log.Error("Exception while getting 802.1x settings", ex);
                commandStatusReporter.ReportProgress(-1, string.Format("Failure when getting 802.1x settings: {0}", ex.Message));
                // Rethrowing with throw; keeps the original exception and stack trace for the
                // caller.
                throw;
            }
        }
    }
}
