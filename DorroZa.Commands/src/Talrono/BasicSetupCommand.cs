/*
 * Changes a Talrono device's IP address and netmask through IAddressService and, when that
 * succeeds, copies both values onto the device node. DoPrepare resets IsSuccessful and builds the
 * device reference. DoExecute sets the address, pauses for a second and then records success, or
 * logs the failure. DoApply updates the node only when IsSuccessful is true. Failures never escape
 * DoExecute; they show up only in IsSuccessful and in the node's OperationStatus.
 */
using System;
using System.Linq;
using System.Net;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.Talrono;
using log4net;
using DorroZa.Services;
using DorroZa.Models.Extensions;
using System.Threading;

namespace DorroZa.Commands.Talrono
{
    /// <summary>
    /// Lets callers check the outcome, because DoExecute swallows failures instead of throwing
    /// them.
    /// </summary>
    public interface IBasicSetupCommand : ICommand
    {
        bool IsSuccessful
        {
            get;
        }
    }

    public class BasicSetupCommand : CancellableCommand, IBasicSetupCommand
    {
        private readonly IPAddress m_ipAddress;
        private readonly IPAddress m_netmask;
        private readonly IDeviceNode m_targetObject;
        private readonly ILog m_log;
        private readonly IAddressService m_addressService;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
        private readonly IThreadControl m_threadControl;
        /// <summary>
        /// Set in DoPrepare; DoExecute and its failure message both read it, so DoPrepare has to
        /// run before DoExecute.
        /// </summary>
        private IDeviceReference m_deviceReference;

        /// <summary>
        /// Passes CancellationToken.None to the base, so this constructor links no caller-supplied
        /// token to the command.
        /// </summary>
        public BasicSetupCommand(IDeviceNode targetObject, IPAddress ip, IPAddress netmask, ILog log,
            IAddressService addressService, IDeviceReferenceFactory deviceReferenceFactory, IThreadControl threadControl)
            : base(CancellationToken.None)
        {
            if (targetObject == null) throw new ArgumentNullException("targetObject");
            if (ip == null) throw new ArgumentNullException("ip");
            if (netmask == null) throw new ArgumentNullException("netmask");
            if (log == null) throw new ArgumentNullException("log");
            if (addressService == null) throw new ArgumentNullException("addressService");
            if (deviceReferenceFactory == null) throw new ArgumentNullException("deviceReferenceFactory");
            if (threadControl == null) throw new ArgumentNullException("threadControl");

            m_targetObject = targetObject;
            m_log = log;
            m_addressService = addressService;
            m_deviceReferenceFactory = deviceReferenceFactory;
            m_threadControl = threadControl;
            m_ipAddress = ip;
            m_netmask = netmask;
        }

        public bool IsSuccessful
        {
            get;
            private set;
        }

        protected override void DoPrepare()
        {
            // Cleared here so that a rerun starts from failure rather than from a previous
            // success.
            IsSuccessful = false;
            m_deviceReference = m_deviceReferenceFactory.Create(m_targetObject);
        }

        protected override void DoExecute(ICommandStatusReporter commandStatusReporter)
        {
            commandStatusReporter.ReportProgress(0, "Setting IP address and netmask...");

            try
            {
                // Wait() blocks on the async call and surfaces its failures wrapped in an
                // AggregateException, which the catch unpacks before logging.
                m_addressService.SetAddressAsync(m_deviceReference, m_ipAddress, m_netmask, CancellationToken).Wait();
                // Sleeps for one second while honouring the token, then checks the token again, so
                // a cancellation during the pause counts as a failure.
                m_threadControl.Sleep(TimeSpan.FromSeconds(1), CancellationToken);
                CancellationToken.ThrowIfCancellationRequested();
                IsSuccessful = true;
            }
            catch (Exception ex)
            {
                // Every exception, cancellation included, is logged and turned into IsSuccessful =
                // false instead of being rethrown.
                m_log.Error("AddressService.SetAddressAsync threw", ex.UnpackSingleAggregatedOrSelf());
                IsSuccessful = false;
            }

            if (!IsSuccessful)
            {
                m_targetObject.OperationStatus = string.Format("Could not change IP address from {0} to {1}.", m_deviceReference.IpAddress, m_ipAddress);
            }

            // Progress ends at 100 in both cases; only the text tells success from failure.
            commandStatusReporter.ReportProgress(100, IsSuccessful ? "Done" : "Failed");
        }

        protected override void DoApply()
        {
            if (IsSuccessful)
            {
                // The node keeps its old address and netmask unless execution succeeded.
                m_targetObject.IPAddress = m_ipAddress;
                m_targetObject.Netmask = m_netmask;
            }
        }
    }
}
