/*
 * Applies a management policy to one device in two ordered steps: first disabling insecure
 * protocols, then optionally resetting the administrator password. DoPrepare builds the device
 * reference that both steps use, so it must run first. Two local flags record how far the run got,
 * so a failure returns SetManagementPolicyErrorResult stating which steps finished, while
 * cancellation is rethrown. A successful run returns SetManagementPolicySuccessResult with the
 * node and the policy.
 */
using System;
using System.Linq;
using System.Threading;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.TaldeVik.Security;

namespace DorroZa.Commands
{
   public class SetManagementPolicyCommand : CancellableCommand<SetManagementPolicyResult>
   {
      private readonly IProtocolDisabler m_protocolDisabler;
      private readonly IAdminPasswordSetter m_adminPasswordSetter;
      private readonly log4net.ILog m_log;
      private readonly IVendorDeviceNode m_device;
      private readonly ManagementPolicy m_managementPolicy;
      private IDeviceReference m_deviceReference;
      private readonly IDeviceReferenceFactory m_deviceReferenceFactory;

      public SetManagementPolicyCommand(IProtocolDisabler protocolDisabler,
                                        IAdminPasswordSetter adminPasswordSetter,
                                        log4net.ILog log,
                                        CancellationToken externalCancellationToken,
                                        IVendorDeviceNode device, ManagementPolicy managementPolicy, IDeviceReferenceFactory deviceReferenceFactory)
                                        : base(externalCancellationToken)
      {
         if(protocolDisabler == null)
            throw new ArgumentNullException(nameof(protocolDisabler));

         if(adminPasswordSetter == null)
            throw new ArgumentNullException(nameof(adminPasswordSetter));

         if(log == null)
            throw new ArgumentNullException(nameof(log));

         if(device == null)
            throw new ArgumentNullException(nameof(device));

         if(managementPolicy == null)
            throw new ArgumentNullException(nameof(managementPolicy));

         if(deviceReferenceFactory == null)
            throw new ArgumentNullException(nameof(deviceReferenceFactory));

         m_protocolDisabler = protocolDisabler;
         m_adminPasswordSetter = adminPasswordSetter;
         m_log = log;
         m_device = device;
         m_managementPolicy = managementPolicy;
         m_deviceReferenceFactory = deviceReferenceFactory;
      }

      protected override void DoPrepare()
      {
         m_deviceReference = m_deviceReferenceFactory.Create(m_device);
      }

      protected override SetManagementPolicyResult DoExecute(ICommandStatusReporter commandStatusReporter)
      {
         // Each flag turns true only after its step finishes or is skipped. They are read only in
         // the catch block, to describe partial progress.
         var protocolDisableStepPassed = false;
         var adminPasswordStepPassed = false;
         try
         {
            commandStatusReporter.ReportProgress(-1, "Applying management policies on device");

            // An empty protocol list skips the call, but the step still counts as passed.
            if(m_managementPolicy.InsecureProtocols.Any())
            {
               m_protocolDisabler.DisableProtocols(m_deviceReference, m_managementPolicy.InsecureProtocols, CancellationToken);
            }

            protocolDisableStepPassed = true;

            // With ResetPassword false the password is left alone, and the step still counts as
            // passed.
            if(m_managementPolicy.ResetPassword)
            {
               m_adminPasswordSetter.SetPassword(m_deviceReference, m_managementPolicy.AdminPassword, CancellationToken);
            }

            adminPasswordStepPassed = true;

            commandStatusReporter.ReportProgress(-1, "Finished applying management policies on device");

            return new SetManagementPolicySuccessResult(m_device, m_managementPolicy);
         }
         catch(Exception exception)
         {
            // Cancellation is not turned into an error result, so a cancelled run gives the caller
            // no record of which steps finished.
            if(exception is OperationCanceledException)
               throw;

            // Here the raw exception Message is used, not an unwrapped one as in the
            // routing-protocol command.
            m_log.Error("Failed to apply management policies on device", exception);
            commandStatusReporter.ReportProgress(-1, string.Format("Failed to apply management policies on device: {0}", exception.Message));
            m_device.OperationStatus = string.Format("Failed to apply management policies on device: {0}", exception.Message);
            // Example: if DisableProtocols succeeds and SetPassword throws, the result has
            // ProtocolDisableStepPassed true and AdminPasswordStepPassed false. A throw from
            // DisableProtocols leaves both flags false.
            return new SetManagementPolicyErrorResult(m_device, m_managementPolicy, exception.Message)
            {
               AdminPasswordStepPassed = adminPasswordStepPassed,
               ProtocolDisableStepPassed = protocolDisableStepPassed
            };
         }
      }
   }
}
