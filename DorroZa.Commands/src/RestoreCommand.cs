/*
 * Restores a saved configuration onto one device and then tries to find the device's new IP
 * address. RestoreCommandFactory holds the shared services and builds one RestoreCommand per
 * device and configuration. DoPrepare builds the device reference. DoExecute runs the restore
 * through the backup service and, on success, rescans the device's scanned network to match the
 * device by LLDP chassis ID. DoApply then copies the outcome onto the node's OperationStatus and
 * IPAddress. Result and NewIpAddress carry state from DoExecute to DoApply, so DoApply must come
 * after DoExecute.
 */
using System;
using System.Linq;
using System.Net;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.Backup;

namespace DorroZa.Commands
{
   public class RestoreCommand : NonCancellableCommand
   {
      private readonly IVendorDeviceNode m_targetObject;
      private readonly ConfigurationInfo m_config;
      private readonly IService m_backup;
      private readonly log4net.ILog m_log;
      private readonly IDeviceScanner m_deviceScanner;
      private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
      /// <summary>
      /// Set only in DoPrepare and read by DoExecute and DetermineNewIp, so DoPrepare has to run
      /// first or the restore gets a null reference.
      /// </summary>
      private IDeviceReference m_deviceReference;

      public RestoreCommand(IVendorDeviceNode targetObject, ConfigurationInfo config, IService backup, log4net.ILog log, IDeviceScanner deviceScanner, IDeviceReferenceFactory deviceReferenceFactory)
      {
         if(targetObject == null)
            throw new ArgumentNullException(nameof(targetObject));
         if(config == null)
            throw new ArgumentNullException(nameof(config));
         if(backup == null)
            throw new ArgumentNullException(nameof(backup));
         if(log == null)
            throw new ArgumentNullException(nameof(log));
         if(deviceScanner == null)
            throw new ArgumentNullException(nameof(deviceScanner));
         if(deviceReferenceFactory == null)
            throw new ArgumentNullException(nameof(deviceReferenceFactory));

         m_targetObject = targetObject;
         m_config = config;
         m_backup = backup;
         m_log = log;
         m_deviceScanner = deviceScanner;
         m_deviceReferenceFactory = deviceReferenceFactory;
      }

      /// <summary>
      /// Holds the default ResultCodes value until DoExecute sets it; DoApply switches on it.
      /// </summary>
      private ResultCodes Result { get; set; }

      /// <summary>
      /// Null unless the restore succeeded and the rescan found exactly one matching node.
      /// </summary>
      private IPAddress NewIpAddress { get; set; }

      protected override void DoPrepare()
      {
         m_deviceReference = m_deviceReferenceFactory.Create(m_targetObject);
      }

      protected override void DoExecute(ICommandStatusReporter commandStatusReporter)
      {
         commandStatusReporter.ReportProgress(0, "Restoring configuration");
         Result = m_backup.Restore(m_deviceReference, m_config);
         // A failed restore skips the rescan and leaves NewIpAddress null.
         if(Result == ResultCodes.Success)
            NewIpAddress = DetermineNewIp();
         commandStatusReporter.ReportProgress(100, "Restore complete");
      }

      /// <summary>
      /// Only Success and Failed set a status; any other result code leaves OperationStatus as it was.
      /// </summary>
      protected override void DoApply()
      {
         switch(Result)
         {
            case ResultCodes.Success:
               m_targetObject.OperationStatus = "Restore complete";
               break;
            case ResultCodes.Failed:
               m_targetObject.OperationStatus = "Failed to restore configuration";
               m_log.ErrorFormat("Failed to restore configuration");
               break;
         }
         // On success, a found address replaces the node's IP. A missing one instead overwrites
         // the Restore complete status set just above with a longer message.
         if(Result == ResultCodes.Success)
         {
            if(NewIpAddress != null)
               m_targetObject.IPAddress = NewIpAddress;
            else
               m_targetObject.OperationStatus = "Restore complete. Could not determine new IP for restored device.";
         }
      }

      private IPAddress DetermineNewIp()
      {
         // Without both a scanned network and a mask there is nothing to rescan. Only the network
         // is passed to the scanner.
         if(m_targetObject.ScannedNetwork == null || m_targetObject.ScannedNetworkMask == null)
            return null;

         var result = m_deviceScanner.IpConfigScan(m_targetObject.ScannedNetwork);
         if(result == null)
            return null;

         // Keeps the nodes whose LLDP chassis ID equals the reference's. No match yields null, and
         // more than one match makes SingleOrDefault throw InvalidOperationException.
         return result
            .Where(node => node.LldpChassisId.Equals(m_deviceReference.ChassisId))
            .Select(node => node.IP)
            .SingleOrDefault();
      }
   }

   /// <summary>
   /// Holds the backup, log, scanner and reference factory services, so callers supply only the
   /// node and configuration for each restore.
   /// </summary>
   public class RestoreCommandFactory : IRestoreCommandFactory
   {
      private readonly IService m_backup;
      private readonly log4net.ILog m_log;
      private readonly IDeviceScanner m_deviceScanner;
      private readonly IDeviceReferenceFactory m_deviceReferenceFactory;

      public RestoreCommandFactory(IService backup, log4net.ILog log, IDeviceScanner deviceScanner, IDeviceReferenceFactory deviceReferenceFactory)
      {
         if(backup == null)
            throw new ArgumentNullException(nameof(backup));
         if(log == null)
            throw new ArgumentNullException(nameof(log));
         if(deviceScanner == null)
            throw new ArgumentNullException(nameof(deviceScanner));
         if(deviceReferenceFactory == null)
            throw new ArgumentNullException(nameof(deviceReferenceFactory));

         m_backup = backup;
         m_log = log;
         m_deviceScanner = deviceScanner;
         m_deviceReferenceFactory = deviceReferenceFactory;
      }

      public ICommand Create(IVendorDeviceNode node, ConfigurationInfo config)
      {
         return new RestoreCommand(node, config, m_backup, m_log, m_deviceScanner, m_deviceReferenceFactory);
      }
   }
}
