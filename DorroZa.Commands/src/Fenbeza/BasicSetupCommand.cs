/*
 * Applies an address, hostname, location and gateway to a device through IBasicSetupService, and
 * after a successful call copies the new address and netmask into the device model. The
 * constructor checks and stores the inputs, packing address and netmask into one CidrAddress.
 * DoPrepare builds the device reference that DoExecute passes to the service, so DoPrepare must
 * run first. DoExecute records the outcome in IsSuccessful and does not let a service error
 * escape. DoApply reads that flag to decide whether the model changes.
 */
using System;
using System.Net;
using log4net;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Models.Extensions;
using DorroZa.Services;
using DorroZa.Services.Fenbeza;

namespace DorroZa.Commands.Fenbeza
{
    public class BasicSetupCommand : CancellableCommand, IBasicSetupCommand
    {
        readonly CidrAddress m_address;
        readonly string m_hostname;
        readonly string m_location;
        readonly IPAddress m_gateway;
        readonly IDeviceNode m_targetObject;
        readonly ILog m_log;
        readonly IBasicSetupService m_basicSetupService;
        readonly IDeviceReferenceFactory m_deviceReferenceFactory;

        IDeviceReference m_deviceReference;

        /// <summary>
        /// The base gets CancellationToken.None, so this command is created without any caller
        /// cancellation source.
        /// </summary>
        public BasicSetupCommand(IDeviceNode targetObject, IPAddress address, IPAddress netmask, string hostname, string location, IPAddress gateway, ILog log, IBasicSetupService basicSetupService, IDeviceReferenceFactory deviceReferenceFactory) : base(System.Threading.CancellationToken.None)
        {
            if (targetObject == null)
            {
                throw new ArgumentNullException(nameof(targetObject));
            }

            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }

            if (basicSetupService == null)
            {
                throw new ArgumentNullException(nameof(basicSetupService));
            }

            if (deviceReferenceFactory == null)
            {
                throw new ArgumentNullException(nameof(deviceReferenceFactory));
            }

            m_targetObject = targetObject;
            m_address = new CidrAddress(address, netmask);
            m_log = log;
            m_basicSetupService = basicSetupService;
            m_deviceReferenceFactory = deviceReferenceFactory;
            m_hostname = hostname;
            m_location = location;
            m_gateway = gateway;
        }

        protected override void DoPrepare()
        {
            // The reference is built here rather than in the constructor. DoExecute uses it for
            // the service call and, on failure, to report the address the device still had.
            m_deviceReference = m_deviceReferenceFactory.Create(m_targetObject);
        }

        protected override void DoExecute(ICommandStatusReporter commandStatusReporter)
        {
            commandStatusReporter.ReportProgress(0, "Performing basic setup...");

            try
            {
                // This blocks on the service task. A fault comes out of Wait wrapped in an
                // AggregateException, so the log call passes the unwrapped exception instead.
                m_basicSetupService.Set(m_deviceReference, m_address, m_hostname, m_location, m_gateway, CancellationToken).Wait();
                IsSuccessful = true;
            }
            catch (Exception e)
            {
                m_log.Error("BasicSetupService.Set threw", e.UnpackSingleAggregatedOrSelf());
                IsSuccessful = false;
            }

            if (!IsSuccessful)
            {
                m_targetObject.OperationStatus = $"Could not change IP address from {m_deviceReference.IpAddress} to {m_address.IpAddress} using CLI.";
            }

            commandStatusReporter.ReportProgress(100, IsSuccessful ? "Done" : "Failed");
        }

        protected override void DoApply()
        {
            // Only a successful run changes the model. After a failure the node keeps its old
            // IPAddress and Netmask, and OperationStatus records the attempted change.
            if (IsSuccessful)
            {
                m_targetObject.IPAddress = m_address.IpAddress;
                m_targetObject.Netmask = m_address.Netmask;
            }
        }

        public bool IsSuccessful { get; private set; }
    }
}
