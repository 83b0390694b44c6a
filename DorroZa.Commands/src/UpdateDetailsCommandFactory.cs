 /*
  * Creates UpdateDetailsCommand instances. It holds the device query, time provider, log, vendor
  * description and the three node factories that every created command shares. The constructor
  * rejects any null dependency with an ArgumentNullException naming it. Create passes these
  * together with the given node and cancellation token. The command's constructor takes them in a
  * different order than this factory does: the token comes third and the vendor comes before the
  * node factories. Reorder carefully when adding a parameter.
  */
 using System; 
using System.Threading; 
using log4net; 
using VendorBranding; 
using DorroZa.Common; 
using DorroZa.Models.PhysicalNetwork; 
using DorroZa.Services;

namespace DorroZa.Commands 
{
 public class UpdateDetailsCommandFactory : IUpdateDetailsCommandFactory 
{ 
private readonly IDeviceQuery m_deviceQuery; 
private readonly ITimeProvider m_timeProvider; 
private readonly ILog m_log; 
private readonly IVendorDeviceNodeFactory m_vendorDeviceNodeFactory; 
private readonly IOemDeviceNodeFactory m_oemDeviceNodeFactory;
 private readonly IUnknownDeviceNodeFactory m_unknownDeviceNodeFactory; 
private readonly IVendor m_vendor;

public UpdateDetailsCommandFactory(IDeviceQuery deviceQuery, ITimeProvider timeProvider, ILog log, IVendorDeviceNodeFactory vendorDeviceNodeFactory, IOemDeviceNodeFactory oemDeviceNodeFactory, IUnknownDeviceNodeFactory unknownDeviceNodeFactory, IVendor vendor) 
{ 
if (deviceQuery == null) 
{ 
throw new ArgumentNullException(nameof(deviceQuery)); 
} if (timeProvider == null) 
{ 
throw new ArgumentNullException(nameof(timeProvider)); 
} if (log == null) 
{ 
throw new ArgumentNullException(nameof(log)); 
} if (vendorDeviceNodeFactory == null) 
{ 
throw new ArgumentNullException(nameof(vendorDeviceNodeFactory)); 
} if (oemDeviceNodeFactory == null) 
{ 
throw new ArgumentNullException(nameof(oemDeviceNodeFactory)); 
} if (unknownDeviceNodeFactory == null) 
{ 
throw new ArgumentNullException(nameof(unknownDeviceNodeFactory)); 
} if (vendor == null) 
{ 
throw new ArgumentNullException(nameof(vendor)); 
} m_deviceQuery = deviceQuery; 
m_timeProvider = timeProvider; 
m_log = log; 
m_vendorDeviceNodeFactory = vendorDeviceNodeFactory; 
m_oemDeviceNodeFactory = oemDeviceNodeFactory; 
m_unknownDeviceNodeFactory = unknownDeviceNodeFactory; 
m_vendor = vendor; 
}

/// <summary>
/// The node is not checked here; a null node makes the command constructor throw
/// ArgumentNullException for targetObject.
/// </summary>
public IUpdateDetailsCommand Create(IDeviceNode node, CancellationToken cancellationToken) 
{ 
return new UpdateDetailsCommand(node, m_deviceQuery, cancellationToken, m_timeProvider, m_log, m_vendor, m_vendorDeviceNodeFactory, m_oemDeviceNodeFactory, m_unknownDeviceNodeFactory); 
} 
} 
}
