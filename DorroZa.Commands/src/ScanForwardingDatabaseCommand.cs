/*
 * Reads one device's forwarding database (FDB) table through the scanning service and returns the
 * result unchanged. DoPrepare turns the node into a device reference that DoExecute passes to the
 * service, so it must run first. Any failure, cancellation included, is logged and reported as
 * progress and then rethrown, so the caller decides what an error means. The node's
 * OperationStatus is never set.
 */
using System;
using System.Threading;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.TaldeVik.Fdb;

namespace DorroZa.Commands
{
   public class ScanForwardingDatabaseCommand : CancellableCommand<ForwardingDatabaseDeviceInfo>
   {
      private readonly log4net.ILog m_log;
      private readonly IScanningService m_scanningService;
      private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
      private readonly IVendorDeviceNode m_networkNode;
      private IDeviceReference m_deviceReference;

      public ScanForwardingDatabaseCommand(IVendorDeviceNode networkNode, log4net.ILog log, IScanningService scanningService, CancellationToken externalCancellationToken, IDeviceReferenceFactory deviceReferenceFactory) : base(externalCancellationToken)
      {
         if(networkNode == null)
            throw new ArgumentNullException(nameof(networkNode));
         if(log == null)
            throw new ArgumentNullException(nameof(log));
         if(scanningService == null)
            throw new ArgumentNullException(nameof(scanningService));
         if(deviceReferenceFactory == null)
            throw new ArgumentNullException(nameof(deviceReferenceFactory));

         m_networkNode = networkNode;
         m_log = log;
         m_scanningService = scanningService;
         m_deviceReferenceFactory = deviceReferenceFactory;
      }

      protected override void DoPrepare()
      {
         m_deviceReference = m_deviceReferenceFactory.Create(m_networkNode);
      }

      protected override ForwardingDatabaseDeviceInfo DoExecute(ICommandStatusReporter commandStatusReporter)
      {
         try
         {
            commandStatusReporter.ReportProgress(-1, "Scanning FDB table");
            // The command's CancellationToken is passed through so the scanning service can
            // observe cancellation.
            var result = m_scanningService.Scan(m_deviceReference, CancellationToken);
            commandStatusReporter.ReportProgress(-1, "Finished scanning FDB table");
            return result;
         }
         catch(Exception exception)
         {
            m_log.Error("ScanForwardingDatabaseCommand failed", exception);
            commandStatusReporter.ReportProgress(-1, string.Format("Error scanning FDB table: {0}", exception.Message));
            // A bare throw keeps the original stack trace, and no result is returned on failure.
            throw;
         }
      }
   }
}
