/*
 * Reads whether LLDP is enabled on one device node by passing a device reference and the command's
 * cancellation token to the scanning service, and returns that boolean as the command result. The
 * constructor rejects null for every dependency, so DoExecute can use the fields without checks.
 * Progress is reported before and after the single service call. On failure, only the start
 * message and an error message are reported.
 */
using System;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.Fdb;
using IDeviceReference = DorroZa.Services.IDeviceReference;
using ILog = log4net.ILog;

namespace DorroZa.Commands
{
    public class GetLldpStatusCommand : CancellableCommand<bool>
    {
        private readonly ILog m_log;
        private readonly IScanningService m_scanningService;
        private readonly IDeviceNode m_networkNode;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;

        public GetLldpStatusCommand(
            IDeviceNode networkNode,
            ILog log,
            IScanningService scanningService,
            System.Threading.CancellationToken externalCancellationToken,
            IDeviceReferenceFactory deviceReferenceFactory)
            : base(externalCancellationToken)
        {
            if (networkNode == null)
            {
                throw new ArgumentNullException("networkNode");
            }

            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            if (scanningService == null)
            {
                throw new ArgumentNullException("scanningService");
            }

            if (deviceReferenceFactory == null)
            {
                throw new ArgumentNullException("deviceReferenceFactory");
            }
     
            m_networkNode = networkNode;
            m_log = log;
            m_scanningService = scanningService;
            m_deviceReferenceFactory = deviceReferenceFactory;
        }

        protected override bool DoExecute(ICommandStatusReporter commandStatusReporter)
        {
            try
            {
                commandStatusReporter.ReportProgress(-1, "Getting LLDP status");
                // The device reference is created inside the try, so a failure in the reference
                // factory is logged and reported in the same way as a failed scan.
                var response = m_scanningService.IsLldpEnabled(m_deviceReferenceFactory.Create(m_networkNode),
                    CancellationToken);
                commandStatusReporter.ReportProgress(-1, "Finished getting LLDP status");
                return response;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is logged at debug level only and rethrown unchanged, so it never
                // produces the error progress message shown for other failures.
                m_log.Debug("Get LLDP status command was cancelled.");
                throw;
            }
            catch (Exception ex)
            {
                m_log.Error("Get LLDP status failed", ex);
                commandStatusReporter.ReportProgress(-1,
                    string.Format("Error getting LLDP status: {0}", ex.Message));
                // Rethrowing with throw; keeps the original exception and its stack trace for the
                // caller.
                throw;
            }
        }
    }
}
