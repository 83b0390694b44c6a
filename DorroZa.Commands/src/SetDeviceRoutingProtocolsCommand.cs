/*
 * Applies routing-protocol settings, reported to the user as MD5 authentication, to one device
 * through the router service, and returns a success or an error result object. DoPrepare builds
 * the device reference used by DoExecute, so it must run first. Every exception is caught, so a
 * failure never propagates. Instead it is logged, reported, written to the node's OperationStatus
 * and returned as SetDeviceRoutingProtocolErrorResult.
 */
using System;
using System.Threading;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.TaldeVik.Security.Hardening.Routing;

namespace DorroZa.Commands
{
   public class SetDeviceRoutingProtocolsCommand : CancellableCommand<SetDeviceRoutingProtocolsResult>
   {
      private readonly IRouterDeviceService m_routerDeviceService;
      private readonly log4net.ILog m_log;
      private readonly IVendorDeviceNode m_device;
      private readonly RouterSettings m_routerSettings;
      private IDeviceReference m_deviceReference;
      private readonly IDeviceReferenceFactory m_deviceReferenceFactory;

      public SetDeviceRoutingProtocolsCommand(IRouterDeviceService routerDeviceService,
         log4net.ILog log,
         CancellationToken externalCancellationToken,
         IVendorDeviceNode device,
         RouterSettings routerSettings,
         IDeviceReferenceFactory deviceReferenceFactory)
         : base(externalCancellationToken)
      {
         if(routerDeviceService == null)
            throw new ArgumentNullException(nameof(routerDeviceService));

         if(log == null)
            throw new ArgumentNullException(nameof(log));

         if(device == null)
            throw new ArgumentNullException(nameof(device));

         if(routerSettings == null)
            throw new ArgumentNullException(nameof(routerSettings));

         if(deviceReferenceFactory == null)
            throw new ArgumentNullException(nameof(deviceReferenceFactory));

         m_routerDeviceService = routerDeviceService;
         m_log = log;
         m_device = device;
         m_routerSettings = routerSettings;
         m_deviceReferenceFactory = deviceReferenceFactory;
      }

      protected override void DoPrepare()
      {
         m_deviceReference = m_deviceReferenceFactory.Create(m_device);
      }

      protected override SetDeviceRoutingProtocolsResult DoExecute(ICommandStatusReporter commandStatusReporter)
      {
         try
         {
            commandStatusReporter.ReportProgress(-1, "Applying MD5 authentication on device");

            // The device is written only when RIP or OSPF is enabled. With both disabled nothing
            // is sent, yet the code still reports finished, sets the MD5 status and returns
            // success.
            if(m_routerSettings.RipSettings.IsEnabled || m_routerSettings.OspfSettings.IsEnabled)
            {
               m_routerDeviceService.SetSettings(m_deviceReference, CancellationToken, m_routerSettings);
            }

            commandStatusReporter.ReportProgress(-1, "Finished applying MD5 authentication on device");

            m_device.OperationStatus = "MD5 authentication applied";
            // The result carries the node and the requested settings, not settings read back from
            // the device.
            return new SetDeviceRoutingProtocolSuccessResult(m_device, m_routerSettings);
         }
         catch(Exception exception)
         {
            // Each use unwraps the exception separately. The log gets the unwrapped exception, and
            // the progress, status and result all carry its Message.
            m_log.Error("Failed to apply MD5 authentication on device", exception.UnpackSingleAggregatedOrSelf());
            commandStatusReporter.ReportProgress(-1, string.Format("Failed to apply MD5 authentication on device: {0}", exception.UnpackSingleAggregatedOrSelf().Message));
            m_device.OperationStatus = string.Format("Failed to set MD5 authentication: {0}", exception.UnpackSingleAggregatedOrSelf().Message);
            // Cancellation ends here too, because no exception type is rethrown, so a cancelled
            // run comes back as an error result.
            return new SetDeviceRoutingProtocolErrorResult(m_device, m_routerSettings, exception.UnpackSingleAggregatedOrSelf().Message);
         }
      }
   }
}
