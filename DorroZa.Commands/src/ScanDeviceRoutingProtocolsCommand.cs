/*
 * Reads a device's routing-protocol settings through the router service and wraps them, with the
 * device reference, as the command's result. DoPrepare builds the reference that DoExecute passes
 * to the service, so it must run first. A cancellation propagates as an exception. Every other
 * failure is logged, reported, written to the node's OperationStatus and returned as an
 * ErrorResponse instead of thrown.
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
   public class ScanDeviceRoutingProtocolsCommand : CancellableCommand<DeviceVlanProtocolsResponseBase>
   {
      private readonly IRouterDeviceService m_routerDeviceService;
      private readonly log4net.ILog m_log;
      private readonly IVendorDeviceNode m_device;
      private IDeviceReference m_deviceReference;
      private readonly IDeviceReferenceFactory m_deviceReferenceFactory;

      public ScanDeviceRoutingProtocolsCommand(IRouterDeviceService routerDeviceService,
         log4net.ILog log,
         CancellationToken externalCancellationToken,
         IVendorDeviceNode device,
         IDeviceReferenceFactory deviceReferenceFactory)
         : base(externalCancellationToken)
      {
         if(routerDeviceService == null)
            throw new ArgumentNullException(nameof(routerDeviceService));

         if(log == null)
            throw new ArgumentNullException(nameof(log));

         if(device == null)
            throw new ArgumentNullException(nameof(device));

         if(deviceReferenceFactory == null)
            throw new ArgumentNullException(nameof(deviceReferenceFactory));

         m_routerDeviceService = routerDeviceService;
         m_log = log;
         m_device = device;
         m_deviceReferenceFactory = deviceReferenceFactory;
      }

      protected override void DoPrepare()
      {
         m_deviceReference = m_deviceReferenceFactory.Create(m_device);
      }

      protected override DeviceVlanProtocolsResponseBase DoExecute(ICommandStatusReporter commandStatusReporter)
      {
         DeviceVlanProtocolsResponseBase result;
         // The service call and the wrapping share one try block, so a throw from GetSettings
         // skips the finished message.
         try
         {
            commandStatusReporter.ReportProgress(-1, "Scanning device for vulnerable routing protocols.");
            result = new DeviceVlanProtocolsResponse(m_deviceReference, m_routerDeviceService.GetSettings(m_deviceReference, CancellationToken));
            commandStatusReporter.ReportProgress(-1, "Vulnerable routing protocol scan finished.");
         }
         catch(Exception exception)
         {
            // Cancellation is rethrown untouched, so the caller sees it as cancellation rather
            // than as an error result; nothing is logged or written to the node for it.
            if(exception is OperationCanceledException)
               throw;

            // ErrorResponse is assignable to DeviceVlanProtocolsResponseBase, so callers must
            // check the result's type to tell a failure from real settings.
            result = new ErrorResponse(m_deviceReference, exception.Message);
            m_log.Error("Failed to scan device", exception);
            commandStatusReporter.ReportProgress(-1, string.Format("Failure during scan process: {0}", exception.Message));
            m_device.OperationStatus = exception.Message;
         }
         return result;
      }
   }
}
