/*
 * Reboots a vendor device by connecting a TaldeVik-flavoured CLI interpreter to its IP address
 * with admin credentials and then executing a Reboot command. The IP address and effective admin
 * password are read from the node in DoPrepare, and DoExecute uses those copies rather than
 * reading the node again.
 */
using System;
using System.Net;
using System.Threading;
using log4net;
using VendorBranding;
using DorroZa.Cli;
using Exception = System.Exception;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Commands
{
    /// <summary>
    /// Reboots a vendor device over a TaldeVik CLI session. Failures are logged and written to the
    /// node's status but never thrown.
    /// </summary>
    public class RebootDeviceCommand : NonCancellableCommand
    {
        private readonly IVendorDeviceNode m_targetObject;
        private readonly IInterpreterFactory m_interpreterFactory;
        private readonly ILog m_log;
        private readonly IVendor m_vendor;
        private IPAddress m_ipAddress;
        private string m_adminPassword;

        public RebootDeviceCommand(IVendorDeviceNode targetObject, IInterpreterFactory interpreterFactory, ILog log, IVendor vendor)
        {
            if (targetObject == null)
            {
                throw new ArgumentNullException("targetObject");
            }

            if (interpreterFactory == null)
            {
                throw new ArgumentNullException("interpreterFactory");
            }

            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            if (vendor == null)
            {
                throw new ArgumentNullException("vendor");
            }
     
            m_targetObject = targetObject;
            m_interpreterFactory = interpreterFactory;
            m_log = log;
            m_vendor = vendor;
        }

        protected override void DoPrepare()
        {
            m_ipAddress = m_targetObject.IPAddress;
            m_adminPassword = m_targetObject.EffectiveAdminPassword;
        }

        protected override void DoExecute(ICommandStatusReporter commandStatusReporter)
        {
            commandStatusReporter.ReportProgress(0, "Rebooting device...");

            try
            {
                // The using block disposes the interpreter before the success status is set, so an
                // exception thrown while disposing also lands in the catch below.
                using (var interpreter = m_interpreterFactory.Create(Flavor.TaldeVik))
                {
                    // Both Connect and Execute receive CancellationToken.None, so the reboot
                    // cannot be cancelled once started. The username is looked up from the
                    // vendor's device data by the node's model.
                    interpreter.Connect(CancellationToken.None, m_ipAddress.ToString(),
                        m_vendor.Devices.AdminUsername(m_targetObject.Model), m_adminPassword);
                    interpreter.Execute(() => new Reboot(), CancellationToken.None);
                }

                m_targetObject.OperationStatus = "Device has been rebooted";
            }
            catch (Exception ex)
            {
                // Any failure, including a null IP address captured in DoPrepare, ends here and is
                // recorded on the node rather than thrown.
                m_log.ErrorFormat("Failed to reboot device: {0}", ex);
                m_targetObject.OperationStatus = $"Reboot failure ({ex.Message})";
            }

            // This final report runs after both success and failure, so its message does not mean
            // the reboot succeeded; the node's OperationStatus holds the actual outcome.
            commandStatusReporter.ReportProgress(100, "Reboot command has been issued.");
        }
    }
}
