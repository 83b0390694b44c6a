/*
 * Queries a device for its IP configuration details and copies the returned location and hostname
 * onto the node. DoPrepare snapshots the node's chassis ID, as a MacAddress, and its IP address.
 * DoExecute queries with that snapshot, and DoApply writes the answer back, so changes made to the
 * node after preparation do not affect the query.
 */
using System;
using System.Net;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.Commands
{
    public class IpConfigGetDetailsCommand : NonCancellableCommand, IIpConfigGetDetailsCommand
    {
        private readonly IDeviceNode m_targetObject;
        private readonly IDeviceQuery m_deviceQuery;

        private IPAddress m_deviceIpAddress;
        private MacAddress m_mac;
        private IpConfigDetails m_response;

        public IpConfigGetDetailsCommand(IDeviceNode targetObject, IDeviceQuery deviceQuery)
        {
            if (targetObject == null)
            {
                throw new ArgumentNullException("targetObject");
            }

            if (deviceQuery == null)
            {
                throw new ArgumentNullException("deviceQuery");
            }

            m_targetObject = targetObject;
            m_deviceQuery = deviceQuery;
        }

        protected override void DoPrepare()
        {
            m_mac = new MacAddress(m_targetObject.ChassisId.Value);
            m_deviceIpAddress = m_targetObject.IPAddress;
        }

        protected override void DoExecute(ICommandStatusReporter commandStatusReporter)
        {
            commandStatusReporter.ReportProgress(0, "Get IPconfig details");
            m_response = m_deviceQuery.GetDetails(m_deviceIpAddress, m_mac);
            // A null response counts as a failure: it is reported as Failed, and DoApply then
            // leaves the node unchanged.
            commandStatusReporter.ReportProgress(100, m_response != null ? "Done" : "Failed");
        }

        protected override void DoApply()
        {
            if (m_response != null)
            {
                m_targetObject.Location = m_response.Location;
                m_targetObject.Hostname = m_response.Hostname;
            }
        }
    }
}
