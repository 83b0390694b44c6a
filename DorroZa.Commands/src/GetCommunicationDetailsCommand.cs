using System;
using System.Net;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.Commands
{
    /// <summary>
    /// Represents a command for getting communication details for a device.
    /// </summary>
    public class GetCommunicationDetailsCommand : CancellableCommand<Services.CommunicationDetails>
    {
        /// <summary>
        /// The non-readonly fields are filled in DoPrepare on the UI thread so DoExecute does not
        /// read the node model for them.
        /// </summary>
        private IPAddress m_ipAddress;
        private readonly IDeviceNode m_targetObject;
        private readonly IDeviceQuery m_deviceQuery;
        private readonly IPort m_targetPort;
        private Services.Port m_localPort;
        private string m_snmpCommunityToUse;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetCommunicationDetailsCommand"/> class.
        /// </summary>
        /// <param name="targetNode">The target node.</param>
        /// <param name="targetPort">The target port.</param>
        /// <param name="deviceQuery">The device Query service.</param>
        /// <param name="cancellationToken">Allows the command to be cancelled.</param>
        public GetCommunicationDetailsCommand(IDeviceNode targetNode, IPort targetPort, IDeviceQuery deviceQuery, System.Threading.CancellationToken cancellationToken) : base(cancellationToken)
        {
            if (targetNode == null)
            {
                throw new ArgumentNullException(nameof(targetNode));
            }
            if (targetPort == null)
            {
                throw new ArgumentNullException(nameof(targetPort));
            }
            if (deviceQuery == null)
            {
                throw new ArgumentNullException(nameof(deviceQuery));
            }

            m_targetObject = targetNode;
            m_deviceQuery = deviceQuery;
            m_targetPort = targetPort;
        }

        #region CancellableCommand implementation [overrides]

        /// <summary>
        /// Initializes the fields that will be used by the <see cref="CancellableCommand{TResult}.DoExecute(ICommandStatusReporter)"/> method.  The execution takes place on the UI thread.
        /// </summary>
        protected override void DoPrepare()
        {
            m_ipAddress = m_targetObject.IPAddress;
            m_localPort = ConnectionUtils.FromModelToServiceDto(m_targetPort);
            m_snmpCommunityToUse = m_targetObject.EffectiveSnmpReadCommunity;
        }

        /// <summary>
        /// Implements the getting of communication details for a device.
        /// </summary>
        /// <param name="commandStatusReporter">The command status reporter.</param>
        protected override Services.CommunicationDetails DoExecute(ICommandStatusReporter commandStatusReporter)
        {
            // SNMPReachable is read from the live node at execution time, not from the prepared
            // snapshot.
            if (m_targetObject.SNMPReachable == AccessibilityState.Inaccessible)
            {
                // An inaccessible device yields null with no progress reported; callers must
                // handle a null result.
                return null;
            }

            commandStatusReporter.ReportProgress(0, "Retrieving communication details");

            // Exceptions from the query, including timeouts, are not caught here and propagate to
            // the caller.
            var result = m_deviceQuery.GetCommunicationDetails(m_snmpCommunityToUse, m_ipAddress, m_localPort, CancellationToken);

            commandStatusReporter.ReportProgress(100, "Retrieval complete");
            
            return result;
        }

        #endregion
    }
}
