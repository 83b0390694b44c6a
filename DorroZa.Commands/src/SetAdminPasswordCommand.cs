/*
 * Sets the administrator password on one device through the password setter, as a command that
 * cannot be cancelled. DoPrepare builds the device reference that DoExecute uses both for the call
 * and in the failure message, so it must run first. A failure writes the device's IP address and
 * the exception text to the node's OperationStatus and then rethrows.
 */
using System;
using System.Threading;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.TaldeVik.Security;

namespace DorroZa.Commands
{
   public class SetAdminPasswordCommand : NonCancellableCommand
   {
      private readonly IVendorDeviceNode m_vendorDeviceNode;
      private readonly string m_password;
      private readonly IAdminPasswordSetter m_adminPasswordSetter;
      private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
      private IDeviceReference m_deviceReference;

      public SetAdminPasswordCommand(IVendorDeviceNode vendorDeviceNode, string password, IAdminPasswordSetter adminPasswordSetter, IDeviceReferenceFactory deviceReferenceFactory)
      {
         if(vendorDeviceNode == null)
            throw new ArgumentNullException(nameof(vendorDeviceNode));
         // Only null is rejected; an empty password is passed on to the setter as given.
         if(password == null)
            throw new ArgumentNullException(nameof(password));
         if(adminPasswordSetter == null)
            throw new ArgumentNullException(nameof(adminPasswordSetter));
         if(deviceReferenceFactory == null)
            throw new ArgumentNullException(nameof(deviceReferenceFactory));

         m_vendorDeviceNode = vendorDeviceNode;
         m_password = password;
         m_adminPasswordSetter = adminPasswordSetter;
         m_deviceReferenceFactory = deviceReferenceFactory;
      }

      protected override void DoPrepare()
      {
         m_deviceReference = m_deviceReferenceFactory.Create(m_vendorDeviceNode);
      }

      protected override void DoExecute(ICommandStatusReporter commandStatusReporter)
      {
         commandStatusReporter.ReportProgress(-1, "Setting admin password...");
         try
         {
            // CancellationToken.None matches the non-cancellable base: once started, the password
            // change is not interrupted by a token.
            m_adminPasswordSetter.SetPassword(m_deviceReference, m_password, CancellationToken.None);
         }
         catch(Exception exception)
         {
            // The message is taken from the result of UnpackSingleAggregatedOrSelf rather than
            // from the caught exception itself. The caught exception is then rethrown unchanged.
            m_vendorDeviceNode.OperationStatus = string.Format("Failed to set admin password on {0}: {1}", m_deviceReference.IpAddress, exception.UnpackSingleAggregatedOrSelf().Message);
            throw;
         }
      }
   }
}
