/*
 * Downloads the running configuration of a known device node as raw bytes through the config
 * service and returns it as the command result. The asynchronous service call is waited on
 * synchronously inside DoExecute. Both success and failure are reported to the status reporter and
 * written to the node's OperationStatus. A failure is also logged and rethrown.
 */
using System;
using System.Threading;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.Config;
using ICommandStatusReporter = DorroZa.Common.ICommandStatusReporter;

namespace DorroZa.Commands
{
    public class GetRunningConfigurationCommand : CancellableCommand<byte[]>, IGetRunningConfigurationCommand
    {
        private readonly IKnownDeviceNode m_targetObject;
        private readonly IService m_configService;
        private readonly log4net.ILog m_log;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;

        public GetRunningConfigurationCommand(IKnownDeviceNode targetObject, IService configService, log4net.ILog log, CancellationToken cancellationToken, IDeviceReferenceFactory deviceReferenceFactory)
            : base(cancellationToken)
        {
            if (targetObject == null)
            {
                throw new ArgumentNullException("targetObject");
            }

            if (configService == null)
            {
                throw new ArgumentNullException("configService");
            }

            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            if (deviceReferenceFactory == null)
            {
                throw new ArgumentNullException("deviceReferenceFactory");
            }

            m_targetObject = targetObject;
            m_configService = configService;
            m_log = log;
            m_deviceReferenceFactory = deviceReferenceFactory;
        }

        protected override byte[] DoExecute(ICommandStatusReporter commandStatusReporter)
        {
            commandStatusReporter.ReportProgress(-1, "Getting running configuration");

            try
            {
                // Reading Result blocks until the task finishes and wraps any fault, including
                // cancellation, in an AggregateException. Cancellation is therefore handled below
                // as an ordinary failure.
                var response = m_configService.GetRunningConfigurationAsync(m_deviceReferenceFactory.Create(m_targetObject), CancellationToken).Result;
                commandStatusReporter.ReportProgress(-1, "Running configuration retrieved");
                m_targetObject.OperationStatus = "Running configuration retrieved";
                return response;
            }
            catch (Exception ex)
            {
                // The unpacked inner exception, or the original one when unpacking returns null,
                // is used only for the log and the messages. The throw below rethrows the original
                // exception, which may still be the AggregateException.
                var exception = ex.UnpackSingleAggregated() ?? ex;
                m_log.ErrorFormat("Failed to get running configuration: {0}", exception);
                commandStatusReporter.ReportProgress(-1, $"Failed to get running configuration: {exception.Message}");
                m_targetObject.OperationStatus = $"Retrieval of running configuration failed ({exception.Message})";
                throw;
            }
        }
    }
}
