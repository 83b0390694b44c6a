/*
 * Applies address, netmask, hostname, location and gateway to a device through
 * IDeviceQuery.ConfigSet. The device is located by its current IP address and by its chassis ID
 * taken as a MAC address. On success, the new address and netmask are written into the model. As a
 * NonCancellableCommand it takes no token, and ConfigSet is called synchronously.
 */
using System;
using System.Net;
using log4net;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.Commands.TaldeVik
{
    public class IpConfigBasicSetupCommand : NonCancellableCommand, IBasicSetupCommand
    {
        readonly IPAddress m_ipAddress;
        readonly IPAddress m_netmask;
        readonly string m_hostname;
        readonly string m_location;
        readonly IPAddress m_gateway;
        readonly IDeviceNode m_targetObject;
        readonly IDeviceQuery m_deviceQuery;
        readonly ILog m_log;

        /// <summary>
        /// Both fields are set in DoPrepare from the node. ConfigSet therefore addresses the device
        /// as it was before the change, and a failure message can name the old address.
        /// </summary>
        IPAddress m_currentIpAddress;
        MacAddress m_mac;

        public IpConfigBasicSetupCommand(IDeviceNode targetObject, IPAddress ip, IPAddress netmask, string hostname, string location, IPAddress gateway, IDeviceQuery deviceQuery, ILog log)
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
            m_ipAddress = ip;
            m_netmask = netmask;
            m_hostname = hostname;
            m_location = location;
            m_gateway = gateway;
        }

        protected override void DoPrepare()
        {
            m_mac = new MacAddress(m_targetObject.ChassisId.Value);
            m_currentIpAddress = m_targetObject.IPAddress;
            // Reset on each prepare so that a previous run's result does not carry into DoApply.
            IsSuccessful = false;
        }

        protected override void DoExecute(ICommandStatusReporter commandStatusReporter)
        {
            commandStatusReporter.ReportProgress(0, "IPconfig Set");

            try
            {
                m_deviceQuery.ConfigSet(m_currentIpAddress, m_mac, m_ipAddress, m_netmask, m_hostname, m_location, m_gateway);
                IsSuccessful = true;
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so the caller learns of a failure only through
                // IsSuccessful and OperationStatus.
                m_log.Error("DeviceQuery.ConfigSet threw", e);
                IsSuccessful = false;
            }

            if (!IsSuccessful)
            {
                m_targetObject.OperationStatus = $"Could not change IP address from {m_currentIpAddress} to {m_ipAddress} using IP config.";
            }

            commandStatusReporter.ReportProgress(100, IsSuccessful ? "Done" : "Failed");
        }

        protected override void DoApply()
        {
            // The model gets the requested values only after ConfigSet has returned without
            // throwing.
            if (IsSuccessful)
            {
                m_targetObject.IPAddress = m_ipAddress;
                m_targetObject.Netmask = m_netmask;
            }
        }

        public bool IsSuccessful { get; private set; }
    }
}
