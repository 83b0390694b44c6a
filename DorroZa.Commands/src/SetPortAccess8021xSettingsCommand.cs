/*
 * Writes 802.1x port access settings to one device through the port access service, and marks
 * itself critical through ICriticalCommand. DoPrepare builds the device reference that DoExecute
 * passes to the service, so it must run first. On success the node's OperationStatus records the
 * write. Any other failure is logged, reported and recorded on the node, then rethrown, while
 * cancellation is rethrown at once with none of that.
 */
using System;
using System.Threading;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.TaldeVik.Security.PortAccess8021x;

namespace DorroZa.Commands
{
   public class SetPortAccess8021xSettingsCommand : CancellableCommand, ICriticalCommand
   {
      private readonly IVendorDeviceNode m_device;
      private readonly Settings m_settings;
      private readonly log4net.ILog m_log;
      private readonly IService m_portAccess8021XService;
      private IDeviceReference m_deviceReference;
      private readonly IDeviceReferenceFactory m_deviceReferenceFactory;

      public SetPortAccess8021xSettingsCommand(IVendorDeviceNode device,
         Settings settings,
         log4net.ILog log,
         IService portAccess8021XService,
         CancellationToken externalCancellationToken, IDeviceReferenceFactory deviceReferenceFactory)
         : base(externalCancellationToken)
      {
         if(device == null)
            throw new ArgumentNullException(nameof(device));

         if(settings == null)
            throw new ArgumentNullException(nameof(settings));

         if(log == null)
            throw new ArgumentNullException(nameof(log));

         if(portAccess8021XService == null)
            throw new ArgumentNullException(nameof(portAccess8021XService));

         if(deviceReferenceFactory == null)
            throw new ArgumentNullException(nameof(deviceReferenceFactory));

         m_device = device;
         m_settings = settings;
         m_log = log;
         m_portAccess8021XService = portAccess8021XService;
         m_deviceReferenceFactory = deviceReferenceFactory;
      }

      protected override void DoPrepare()
      {
         m_deviceReference = m_deviceReferenceFactory.Create(m_device);
      }

      protected override void DoExecute(ICommandStatusReporter commandStatusReporter)
      {
         commandStatusReporter.ReportProgress(-1, "Setting 802.1x settings.");

         try
         {
            m_portAccess8021XService.SetSettings(m_deviceReference, CancellationToken, m_settings);
            commandStatusReporter.ReportProgress(-1, "Finished setting 802.1x settings.");
            // The status is set only after SetSettings returns, so a throw from it never leaves
            // the success message on the node.
            m_device.OperationStatus = "802.1x settings written.";
         }
         catch(Exception exception)
         {
            // A cancelled write skips logging and leaves OperationStatus as it was, whatever state
            // the device was left in.
            if(exception is OperationCanceledException)
               throw;

            m_log.Error("Exception while setting 802.1x settings", exception);
            commandStatusReporter.ReportProgress(-1, string.Format("Failure when setting 802.1x settings: {0}", exception.Message));
            m_device.OperationStatus = string.Format("Failed to write 802.1x settings: {0}", exception.Message);
            // Rethrown after recording, so the caller still sees the failure as an exception.
            throw;
         }
      }

      /// <summary>
      /// Text for ICriticalCommand that explains the risk of cancelling. It is a fixed string, the
      /// same for every device.
      /// </summary>
      public string DescriptionOfCriticality
      {
         get
         {
            return "By cancelling this operation the network devices may end up in an undefined state.";
         }
      }
   }
}
