/*
 * Builds SetAdminPasswordCommand instances. It holds the password setter and the device reference
 * factory once, so each call supplies only the target node and the password. Create does no checks
 * of its own. A null node or password is rejected by the command's constructor with
 * ArgumentNullException, and the new command receives the held services as they are.
 */
using System;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.Security;

namespace DorroZa.Commands
{
   public class SetAdminPasswordCommandFactory : ISetAdminPasswordCommandFactory
   {
      private readonly IAdminPasswordSetter m_adminPasswordSetter;
      private readonly IDeviceReferenceFactory m_deviceReferenceFactory;

      public SetAdminPasswordCommandFactory(IAdminPasswordSetter adminPasswordSetter, IDeviceReferenceFactory deviceReferenceFactory)
      {
         if(adminPasswordSetter == null)
            throw new ArgumentNullException(nameof(adminPasswordSetter));
         if(deviceReferenceFactory == null)
            throw new ArgumentNullException(nameof(deviceReferenceFactory));

         m_adminPasswordSetter = adminPasswordSetter;
         m_deviceReferenceFactory = deviceReferenceFactory;
      }

      public ICommand Create(IVendorDeviceNode vendorDeviceNode, string password)
      {
         return new SetAdminPasswordCommand(vendorDeviceNode, password, m_adminPasswordSetter, m_deviceReferenceFactory);
      }
   }
}
