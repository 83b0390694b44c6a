 /*
  * Reads a vendor device's system information and copies its architecture, platform and product
  * onto the device node, split over the phases of CancellableCommand. DoPrepare builds a device
  * reference from the node. DoExecute passes that reference and the command's cancellation token
  * to the system service. DoApply writes the fetched values back onto the node. The phases share
  * state only through m_deviceReference and m_systemInfo, so they must run in that order.
  */
 using System; 
using System.Threading; 
using DorroZa.Common; 
using DorroZa.Models.Extensions; 
using DorroZa.Models.PhysicalNetwork; 
using DorroZa.Services; 
using DorroZa.Services.TaldeVik.Sys;

namespace DorroZa.Commands 
{
 public class UpdateArchitectureCommand : CancellableCommand, IUpdateArchitectureCommand 
{ 
private readonly IVendorDeviceNode m_vendorDeviceNode;
 private readonly ISysService m_sysService; 
/// <summary>
/// Set only by DoExecute and read by DoApply, which relies on DoExecute having run first to fill
/// it.
/// </summary>
private SystemInfo m_systemInfo; 
private IDeviceReference m_deviceReference; 
private readonly IDeviceReferenceFactory m_deviceReferenceFactory;

public UpdateArchitectureCommand(IVendorDeviceNode vendorDeviceNode, ISysService sysService, IDeviceReferenceFactory deviceReferenceFactory, CancellationToken cancellationToken) : base(cancellationToken) 
{ 
if (vendorDeviceNode == null) 
{ 
throw new ArgumentNullException(nameof(vendorDeviceNode)); 
} if (sysService == null) 
{ 
throw new ArgumentNullException(nameof(sysService)); 
} if (deviceReferenceFactory == null) 
{ 
throw new ArgumentNullException(nameof(deviceReferenceFactory)); 
} m_vendorDeviceNode = vendorDeviceNode; 
m_sysService = sysService; 
m_deviceReferenceFactory = deviceReferenceFactory;
 }

protected override void DoPrepare()
 { 
m_deviceReference = m_deviceReferenceFactory.Create(m_vendorDeviceNode); 
}

protected override void DoExecute(ICommandStatusReporter commandStatusReporter)
 { 
commandStatusReporter.ReportProgress(-1, "Acquiring architecture information..."); 
m_systemInfo = m_sysService.GetSystemInfo(m_deviceReference, CancellationToken); 
}

 protected override void DoApply()
 { 
m_vendorDeviceNode.Architecture = m_systemInfo.Architecture;
 m_vendorDeviceNode.Platform = m_systemInfo.Platform; 
m_vendorDeviceNode.Product = m_systemInfo.Product; 
} 
} 
}
