/*
 * Factory resets a device over a TaldeVik CLI session as a non-cancellable command. DoPrepare
 * copies the node's IP address and effective admin password into fields, and DoExecute then works
 * from those copies. DoExecute opens an interpreter, connects with the vendor's admin username for
 * the device model, issues the factory reset and disposes of the session. It writes success or
 * failure to the node's OperationStatus.
 */
using System;
using System.Net;
using DorroZa.Cli;
using Exception = System.Exception;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using log4net;
using VendorBranding;

namespace DorroZa.Commands
{
    public class FactoryResetDeviceCommand : NonCancellableCommand
    {
        private readonly IVendorDeviceNode m_targetObject;
        private readonly IInterpreterFactory m_interpreterFactory;
        private readonly ILog m_log;
        private readonly IVendor m_vendor;
        private IPAddress m_ipAddress;
        private string m_adminPassword;

        public FactoryResetDeviceCommand(IVendorDeviceNode targetObject, IInterpreterFactory interpreterFactory, ILog log, IVendor vendor)
        {
            if (targetObject == null)
            {
                throw new ArgumentNullException(nameof(targetObject));
            }
            if (interpreterFactory == null)
            {
                throw new ArgumentNullException(nameof(interpreterFactory));
            }
            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }
            if (vendor == null)
            {
                throw new ArgumentNullException(nameof(vendor));
            }

            m_targetObject = targetObject;
            m_interpreterFactory = interpreterFactory;
            m_log = log;
            m_vendor = vendor;
        }

        /// <summary>
        /// Initializes the fields that will be used by the <see cref="NonCancellableCommand.DoExecute(ICommandStatusReporter)"/> method.  The execution takes place on the UI thread.
        /// </summary>
        protected override void DoPrepare()
        {
            // A null address here makes the ToString call in DoExecute throw, and the catch there
            // turns that into a failure status.
            m_ipAddress = m_targetObject.IPAddress;
            m_adminPassword = m_targetObject.EffectiveAdminPassword;
        }

        /// <summary>
        /// Implements factory reset the specified target device.
        /// </summary>
        /// <param name="commandStatusReporter">The command status reporter.</param>
        protected override void DoExecute(ICommandStatusReporter commandStatusReporter)
        {
            commandStatusReporter.ReportProgress(0, "Factory resetting device...");

            try
            {
                // The using block disposes of the interpreter after the reset, including when
                // Connect or Execute throws.
                using (var interpreter = m_interpreterFactory.Create(Flavor.TaldeVik))
                {
                    interpreter.Connect(System.Threading.CancellationToken.None, m_ipAddress.ToString(), m_vendor.Devices.AdminUsername(m_targetObject.Model), m_adminPassword);
                    // Both calls use CancellationToken.None, so once the session starts it cannot
                    // be cancelled through a token.
                    interpreter.Execute(() => new FactoryReset(), System.Threading.CancellationToken.None);
                }

                m_targetObject.OperationStatus = "Device has been factory reset";
            }
            catch (Exception exception)
            {
                m_log.ErrorFormat("Failed to factory reset device: {0}", exception);
                // The error is logged and shown in the status rather than rethrown, so the command
                // completes normally even when the reset fails.
                m_targetObject.OperationStatus = $"Factory reset failure ({exception.Message})";
            }

            // Progress reaches 100 in both outcomes; the status set above is what tells them
            // apart.
            commandStatusReporter.ReportProgress(100, "Factory reset command has been issued.");
        }
    }
}
