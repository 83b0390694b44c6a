 /*
  * Holds the system service and device-reference factory once, so each Create call needs only a
  * device node and a token to build a fresh UpdateArchitectureCommand. Both dependencies are
  * null-checked here. The node is checked only by the command's own constructor, which throws
  * ArgumentNullException for a null node.
  */
 using System; 
using System.Threading; 
using DorroZa.Common; 
using DorroZa.Models.Extensions; 
using DorroZa.Models.PhysicalNetwork; 
using DorroZa.Services.TaldeVik.Sys;

namespace DorroZa.Commands 
{
 public class UpdateArchitectureCommandFactory : IUpdateArchitectureCommandFactory 
{ 
private readonly ISysService m_sysService; 
private readonly IDeviceReferenceFactory m_deviceReferenceFactory;

public UpdateArchitectureCommandFactory(ISysService sysService, IDeviceReferenceFactory deviceReferenceFactory) 
{ 
if (sysService == null) 
{ 
throw new ArgumentNullException(nameof(sysService)); 
} if (deviceReferenceFactory == null) 
{ 
throw new ArgumentNullException(nameof(deviceReferenceFactory)); 
} m_sysService = sysService; 
m_deviceReferenceFactory = deviceReferenceFactory; 
}

public IUpdateArchitectureCommand Create(IVendorDeviceNode vendorDeviceNode, CancellationToken cancellationToken) 
{ 
return new UpdateArchitectureCommand(vendorDeviceNode, m_sysService, m_deviceReferenceFactory, cancellationToken); 
} 
} 
}
