using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using log4net;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using LldpConnectionItem = DorroZa.Models.PhysicalNetwork.LldpConnectionItem;

namespace DorroZa.Commands
{
    /// <summary>
    /// Represents a command for getting (LLDP) connection information.
    /// </summary>
    public class GetConnectionCommand : CancellableCommand<IList<LldpConnectionItem>>
    {
        private IPAddress m_ipAddress;
        private readonly IDeviceNode m_targetObject;
        private readonly IDeviceQuery m_deviceQuery;
        private readonly ILog m_log;
        private string m_snmpCommunityToUse;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetConnectionCommand"/> class.
        /// </summary>
        /// <param name="targetObject">The target object.</param>
        /// <param name="deviceQuery">The device Query service.</param>
        /// <param name="cancellationToken">Allows the command to be cancelled.</param>
        /// <param name="log">The logger.</param>
        public GetConnectionCommand(IDeviceNode targetObject, IDeviceQuery deviceQuery, System.Threading.CancellationToken cancellationToken, ILog log) : base(cancellationToken)
        {
            if (targetObject == null)
            {
                throw new ArgumentNullException(nameof(targetObject));
            }
            if (deviceQuery == null)
            {
                throw new ArgumentNullException(nameof(deviceQuery));
            }
            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }

            m_targetObject = targetObject;
            m_deviceQuery = deviceQuery;
            m_log = log;
        }

        #region CancellableCommand implementation [overrides]

        /// <summary>
        /// Initializes the fields that will be used by the <see cref="CancellableCommand{TResult}.DoExecute(ICommandStatusReporter)"/> method.  The execution takes place on the UI thread.
        /// </summary>
        protected override void DoPrepare()
        {
            m_ipAddress = m_targetObject.IPAddress;
            m_snmpCommunityToUse = m_targetObject.EffectiveSnmpReadCommunity;
        }

        /// <summary>
        /// Implements the getting the connection information.
        /// </summary>
        /// <param name="commandStatusReporter">The command status reporter.</param>
        protected override IList<LldpConnectionItem> DoExecute(ICommandStatusReporter commandStatusReporter)
        {
            m_log.DebugFormat("About to get connection from {0}.", m_ipAddress);

            if (m_targetObject.SNMPReachable == AccessibilityState.Inaccessible)
            {
                // The interpolated string has its braces doubled so that {0} survives as a format
                // placeholder for DebugFormat.
                m_log.DebugFormat($"Can't get connections from {{0}}: {nameof(IDeviceNode.SNMPReachable)} == {nameof(AccessibilityState.Inaccessible)}", m_ipAddress);

                // An empty list rather than null is returned here, so callers need no null check.
                return new List<LldpConnectionItem>();
            }

            commandStatusReporter.ReportProgress(-1, "Getting connection information");

            IList<Services.LldpConnectionItem> result = null;
            try
            {   
                result = m_deviceQuery.GetConnections(m_snmpCommunityToUse, m_ipAddress, CancellationToken);
                // A successful query marks the device reachable, and a timeout marks it
                // unreachable, so later commands skip it.
                m_targetObject.SNMPReachable = AccessibilityState.Accessible;
            }
            catch (TimeoutException)
            {
                m_targetObject.SNMPReachable = AccessibilityState.Inaccessible;
                m_log.DebugFormat("Timeout while getting connections from {0}.", m_ipAddress);
            }

            m_log.DebugFormat("Finished getting connection from {0}", m_ipAddress);
            // A timeout leaves result null, which produces an empty list.
            return result?.Select(r => r.ToModel()).ToList() ?? new List<LldpConnectionItem>();
        }
        #endregion
    }
}
