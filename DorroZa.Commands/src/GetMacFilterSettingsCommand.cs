/*
 * Fetches the MAC filter settings of a vendor device node from the MAC filter service and returns
 * them as the command result. The node is stored as a plain device node, but the constructor only
 * accepts a vendor node. Cancellation is not rethrown: it is logged at debug level and the command
 * returns null, so callers must treat a null result as a cancelled run. Any other exception is
 * logged, reported to the status reporter, written to the node's OperationStatus and rethrown.
 */
using System;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.TaldeVik.Security.MacFilter;
using ILog = log4net.ILog;

namespace DorroZa.Commands
{
    public class GetMacFilterSettingsCommand : CancellableCommand<MacFilter>
    {
        private readonly ILog m_log;
        private readonly IService m_macFilterApplicationService;
        private readonly IDeviceNode m_vendorNode;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;

        public GetMacFilterSettingsCommand(
            IVendorDeviceNode vendorNode,
            ILog log,
            IService macFilterApplicationService,
            System.Threading.CancellationToken externalCancellationToken,
            IDeviceReferenceFactory deviceReferenceFactory) : base(externalCancellationToken)
        {
            if (vendorNode == null)
            {
                throw new ArgumentNullException("vendorNode");
            }

            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            if (macFilterApplicationService == null)
            {
                throw new ArgumentNullException("macFilterApplicationService");
            }

            if (deviceReferenceFactory == null)
            {
                throw new ArgumentNullException("deviceReferenceFactory");
            }

            m_vendorNode = vendorNode;
            m_log = log;
            m_macFilterApplicationService = macFilterApplicationService;
            m_deviceReferenceFactory = deviceReferenceFactory;
        }

        protected override MacFilter DoExecute(ICommandStatusReporter commandStatusReporter)
        {
            try
            {
                commandStatusReporter.ReportProgress(-1,
                    "Getting MAC filter settings");
                // The device reference is built inside the try, so a failure while creating it
                // takes the same error path as a failed service call.
                var macFilterSettings = m_macFilterApplicationService.GetMacFilterSettings(
                    m_deviceReferenceFactory.Create(m_vendorNode), CancellationToken);
                commandStatusReporter.ReportProgress(-1,
                    "Finished getting MAC filter settings");
                return macFilterSettings;
            }
            catch (OperationCanceledException)
            {
                m_log.Debug("Get MAC filter settings was canceled");
                // Nothing is rethrown here, so a cancelled run ends by returning null from
                // DoExecute rather than with an exception.
                return null;
            }
            catch (Exception ex)
            {
                m_log.Error("Get MAC filter settings failed", ex);
                commandStatusReporter.ReportProgress(-1,
                    string.Format("Error getting MAC filter settings: {0}", ex.Message));
                // Writing the failure to the node's OperationStatus keeps the error visible on the
                // node after the exception has propagated out of this method.
                m_vendorNode.OperationStatus = string.Format("Failed to get MAC filter settings: {0}", ex.Message);
                throw;
            }
        }
    }
}
