using System;
using System.Collections.Generic;
using System.Net;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using Port = DorroZa.Services.Port;

namespace DorroZa.Commands
{
    /// <summary>
    /// Represents a command for getting communication summary for a device.
    /// </summary>
    public class GetCommunicationSummaryCommand : CancellableCommand<IList<CommunicationSummary>>
    {
        /// <summary>
        /// These fields are captured in DoPrepare on the UI thread and then read by DoExecute.
        /// </summary>
        private IPAddress m_ipAddress;
        private readonly IDeviceNode m_targetObject;
        private readonly IDeviceQuery m_deviceQuery;
        private IList<Port> m_localPorts;
        private string m_snmpCommunityToUse;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetCommunicationSummaryCommand"/> class.
        /// </summary>
        /// <param name="targetObject">The target object.</param>
        /// <param name="deviceQuery">The device Query service.</param>
        /// <param name="cancellationToken">Allows the command to be cancelled.</param>
        public GetCommunicationSummaryCommand(IDeviceNode targetObject, IDeviceQuery deviceQuery, System.Threading.CancellationToken cancellationToken) : base(cancellationToken)
        {
            if (targetObject == null)
            {
                throw new ArgumentNullException(nameof(targetObject));
            }
            if (deviceQuery == null)
            {
                throw new ArgumentNullException(nameof(deviceQuery));
            }

            m_targetObject = targetObject;
            m_deviceQuery = deviceQuery;
        }

        #region CancellableCommand implementation [overrides]

        /// <summary>
        /// Initializes the fields that will be used by the <see cref="CancellableCommand{TResult}.DoExecute(ICommandStatusReporter)"/> method.  The execution takes place on the UI thread.
        /// </summary>
        protected override void DoPrepare()
        {
            m_ipAddress = m_targetObject.IPAddress;
            // Manually added ports are left out, using the default of ListLocalPorts.
            m_localPorts = ConnectionUtils.ListLocalPorts(m_targetObject);
            m_snmpCommunityToUse = m_targetObject.EffectiveSnmpReadCommunity;
        }

        /// <summary>
        /// Implements the getting of communication summary for a device.
        /// </summary>
        /// <param name="commandStatusReporter">The command status reporter.</param>
        protected override IList<Services.CommunicationSummary> DoExecute(ICommandStatusReporter commandStatusReporter)
        {
            // Inaccessible devices return null rather than an empty list, unlike
            // GetConnectionCommand.
            if (m_targetObject.SNMPReachable == AccessibilityState.Inaccessible)
            {
                return null;
            }

            commandStatusReporter.ReportProgress(0, "Retrieving communication summary");

            // Query exceptions are not caught here and reach the caller.
            var result = m_deviceQuery.GetCommunicationSummary(m_snmpCommunityToUse, m_ipAddress, m_localPorts, CancellationToken);

            commandStatusReporter.ReportProgress(100, "Retrieval complete");
            
            return result;
        }

        #endregion
    }
}
