/*
 * Scans one device for hardening issues through the management scanner and returns whatever the
 * scanner answers. DoPrepare builds the device reference that DoExecute needs, so it has to run
 * first. A failure reported by the scanner arrives as an ErrorResponse result, which is logged and
 * reported but still returned. Exceptions are not caught here and pass to the caller.
 */
using System;
using System.Threading;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.TaldeVik.Security.Hardening.Management;

namespace DorroZa.Commands
{
   public class ScanDeviceVulnerabilitiesCommand : CancellableCommand<DeviceVulnerabilityBase>
   {
      private readonly IScannerService m_managementScanner;
      private readonly log4net.ILog m_log;
      private readonly IVendorDeviceNode m_device;
      private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
      private IDeviceReference m_deviceReference;

      public ScanDeviceVulnerabilitiesCommand(IScannerService managementScanner,
         log4net.ILog log,
         CancellationToken externalCancellationToken,
         IVendorDeviceNode device,
         IDeviceReferenceFactory deviceReferenceFactory)
         : base(externalCancellationToken)
      {
         if(managementScanner == null)
            throw new ArgumentNullException(nameof(managementScanner));

         if(log == null)
            throw new ArgumentNullException(nameof(log));

         if(device == null)
            throw new ArgumentNullException(nameof(device));

         if(deviceReferenceFactory == null)
            throw new ArgumentNullException(nameof(deviceReferenceFactory));

         m_managementScanner = managementScanner;
         m_log = log;
         m_device = device;
         m_deviceReferenceFactory = deviceReferenceFactory;
      }

      protected override void DoPrepare()
      {
         m_deviceReference = m_deviceReferenceFactory.Create(m_device);
      }

      protected override DeviceVulnerabilityBase DoExecute(ICommandStatusReporter commandStatusReporter)
      {
         commandStatusReporter.ReportProgress(-1, "Scanning device for hardening issues.");

         var response = m_managementScanner.ScanDevice(m_deviceReference, CancellationToken);

         // An error is recognised only by the response's runtime type. Its ErrorMessage goes to
         // the log and to progress, and the node's OperationStatus is left unchanged.
         if(response is ErrorResponse)
         {
            m_log.Error(string.Format("Failed to scan device: {0}", ((ErrorResponse) response).ErrorMessage));
            commandStatusReporter.ReportProgress(-1, string.Format("Failure during scan process: {0}", ((ErrorResponse) response).ErrorMessage));
         }
         else
         {
            commandStatusReporter.ReportProgress(-1, "Hardening issues scan finished.");
         }

         // Success and error responses are both returned, so callers must test for ErrorResponse
         // themselves.
         return response;
      }
   }
}
