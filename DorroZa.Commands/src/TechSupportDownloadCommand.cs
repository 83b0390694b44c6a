/*
 * Downloads a tech support file from one device's web URL to a local path, using the node's
 * effective admin password. DoPrepare captures the node's WebUrl, so the download uses the address
 * read at preparation even if the node changes before DoExecute. DoExecute does not rethrow errors
 * from the download. Each one is logged, and the outcome shows only in the node's OperationStatus.
 */
using System;
using System.Threading;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.Commands
{
   public class TechSupportDownloadCommand : CancellableCommand
   {
      private readonly IVendorDeviceNode m_targetObject;
      private readonly IDeviceTechSupport m_deviceTechSupport;
      private readonly string m_targetPath;
      private readonly log4net.ILog m_log;
      private Uri m_uri;

      public TechSupportDownloadCommand(IVendorDeviceNode targetObject, IDeviceTechSupport deviceTechSupport, log4net.ILog log, string targetPath, CancellationToken cancellationToken)
         : base(cancellationToken)
      {
         if(targetObject == null)
            throw new ArgumentNullException(nameof(targetObject));

         if(deviceTechSupport == null)
            throw new ArgumentNullException(nameof(deviceTechSupport));

         if(log == null)
            throw new ArgumentNullException(nameof(log));

         // Only null is rejected; whether the path is usable is left to the download.
         if(targetPath == null)
            throw new ArgumentNullException(nameof(targetPath));

         m_targetObject = targetObject;
         m_deviceTechSupport = deviceTechSupport;
         m_log = log;
         m_targetPath = targetPath;
      }

      protected override void DoPrepare()
      {
         m_uri = m_targetObject.WebUrl;
      }

      protected override void DoExecute(ICommandStatusReporter commandStatusReporter)
      {
         commandStatusReporter.ReportProgress(-1, "Downloading Tech Support file");
         try
         {
            m_deviceTechSupport.Download(m_uri, m_targetObject.EffectiveAdminPassword, m_targetPath, CancellationToken);
            m_targetObject.OperationStatus = "Download completed";
         }
         catch(Exception exception)
         {
            // Cancellation is caught here as well, so a cancelled download ends with a Download
            // failed status rather than an exception.
            m_log.ErrorFormat("Failed to download tech support file: {0}", exception);
            m_targetObject.OperationStatus = string.Format("Download failed ({0})", exception.Message);
         }
      }
   }
}
