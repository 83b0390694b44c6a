/*
 * Performs basic setup on a device with version 5 firmware through the CLI interpreter service, in
 * two steps tied to two device references. BasicSetup is sent over the device's current address,
 * and then CopyRunningToStart is sent over the new one. DoPrepare builds both references, and
 * DoExecute needs them. DoApply copies the new address and netmask into the model only when
 * IsSuccessful is set. Failures are logged, noted in OperationStatus and rethrown.
 */
using System;
using System.Net;
using System.Threading;
using log4net;
using DorroZa.Cli;
using Exception = System.Exception;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.Cli;

namespace DorroZa.Commands.TaldeVik
{
    public class TaldeVik5XBasicSetupCommand : CancellableCommand, IBasicSetupCommand
    {
        private readonly IPAddress m_ipAddress;
        private readonly IPAddress m_netmask;
        private readonly string m_hostname;
        private readonly string m_location;
        private readonly IPAddress m_gateway;
        private readonly IDeviceNode m_targetObject;
        private readonly ILog m_log;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
        private readonly IInterpreterService m_interpreterSevice;

        /// <summary>
        /// m_oldDeviceReference points at the device as currently configured, and
        /// m_newDeviceReference at the requested ip and netmask. Both come from the factory in
        /// DoPrepare.
        /// </summary>
        private IDeviceReference m_newDeviceReference;
        private IDeviceReference m_oldDeviceReference;

        public TaldeVik5XBasicSetupCommand(IDeviceNode targetObject, IPAddress ip, IPAddress netmask, string hostname, string location, IPAddress gateway, IInterpreterService interpreterSevice, ILog log, IDeviceReferenceFactory deviceReferenceFactory) : base(CancellationToken.None)
        {
            if (targetObject == null)
            {
                throw new ArgumentNullException(nameof(targetObject));
            }

            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }

            if (deviceReferenceFactory == null)
            {
                throw new ArgumentNullException(nameof(deviceReferenceFactory));
            }

            if (interpreterSevice == null)
            {
                throw new ArgumentNullException(nameof(interpreterSevice));
            }

            m_targetObject = targetObject;
            m_log = log;
            m_deviceReferenceFactory = deviceReferenceFactory;
            m_interpreterSevice = interpreterSevice;
            m_ipAddress = ip;
            m_netmask = netmask;
            m_hostname = hostname;
            m_location = location;
            m_gateway = gateway;
        }

        protected override void DoPrepare()
        {
            m_oldDeviceReference = m_deviceReferenceFactory.Create(m_targetObject);
            m_newDeviceReference = m_deviceReferenceFactory.Create(m_targetObject, m_ipAddress, m_netmask);
            IsSuccessful = false;
        }

        protected override void DoExecute(ICommandStatusReporter commandStatusReporter)
        {
            commandStatusReporter.ReportProgress(-1, "Setting basic parameters...");

            try
            {
                // The BasicSetup command carries the old and the new address pairs. If the old
                // reference has no netmask, the new netmask is used for the old CidrAddress as
                // well.
                m_interpreterSevice.Execute(m_oldDeviceReference, CancellationToken, () =>
                    new BasicSetup(new CidrAddress(m_oldDeviceReference.IpAddress, m_oldDeviceReference.Netmask ?? m_newDeviceReference.Netmask), new CidrAddress(m_newDeviceReference.IpAddress, m_newDeviceReference.Netmask),  m_hostname, m_location, m_gateway));
                // After BasicSetup, the interpreter tied to the old reference is invalidated, and
                // the follow-up command goes through the new reference, which matches the address
                // just set. The steps must stay in this order: BasicSetup, then invalidation, then
                // CopyRunningToStart.
                m_interpreterSevice.InvalidateInterpreter(m_oldDeviceReference);
                m_interpreterSevice.Execute(m_newDeviceReference, CancellationToken, () => new CopyRunningToStart());

                IsSuccessful = true;
                commandStatusReporter.ReportProgress(-1, IsSuccessful ? "Done" : "Failed");
            }
            catch (Exception e)
            {
                m_log.Error("Error setting basic parameters", e);
                m_targetObject.OperationStatus = $"Could not change set basic parameters.";
                IsSuccessful = false;
                // Unlike IpConfigBasicSetupCommand, this command rethrows the error after clearing
                // IsSuccessful. DoApply then leaves the model alone, and the caller also sees the
                // exception.
                throw;
            }
        }

        protected override void DoApply()
        {
            if (IsSuccessful)
            {
                m_targetObject.IPAddress = m_ipAddress;
                m_targetObject.Netmask = m_netmask;
            }
        }

        public bool IsSuccessful { get; private set; }
    }
}
