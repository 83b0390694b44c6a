 /*
  * Queries one device over SNMP for its basic details and merges a node built from them into the
  * device's network. DoPrepare captures the IP address and clears earlier output. DoExecute skips
  * devices already marked inaccessible; otherwise it asks the device query for details and updates
  * SNMPReachable from the outcome. DoApply builds a new node from the response, hands it to the
  * network's AddOrUpdateNode, and exposes the outcome through Result. MakeDeviceNode picks one of
  * three node kinds: vendor when the family is supported and the model is not OEM, OEM when the
  * family is supported and the model is OEM, and unknown otherwise.
  */
 using System; 
using System.Linq; 
using System.Net; 
using System.Threading; 
using log4net; 
using VendorBranding; 
using DorroZa.Common; 
using DorroZa.Models.PhysicalNetwork; 
using DorroZa.Services;
using PowerState = DorroZa.Models.PhysicalNetwork.PowerState;
using AlarmState = DorroZa.Models.PhysicalNetwork.AlarmState;

namespace DorroZa.Commands 
{
 public class UpdateDetailsCommand : CancellableCommand, IUpdateDetailsCommand 
{ 
/// <summary>
/// Copied from the target in DoPrepare, so every log line and the query within one run use the same
/// address.
/// </summary>
private IPAddress m_ipAddress; 
private readonly IDeviceNode m_targetObject; 
private readonly IDeviceQuery m_deviceQuery; 
private readonly ITimeProvider m_timeProvider; 
private readonly ILog m_log; 
private DeviceDetails m_response; 
private readonly IVendor m_vendor; 
private readonly IVendorDeviceNodeFactory m_vendorDeviceNodeFactory; 
private readonly IOemDeviceNodeFactory m_oemDeviceNodeFactory; 
private readonly IUnknownDeviceNodeFactory m_unknownDeviceNodeFactory; 
/// <summary>
/// Stays null when the device was skipped, gave no response or timed out, so callers of Result must
/// handle null.
/// </summary>
private AddOrUpdateNodeResult m_result;

public UpdateDetailsCommand(IDeviceNode targetObject, IDeviceQuery deviceQuery, CancellationToken cancellationToken, ITimeProvider timeProvider, ILog log, IVendor vendor, IVendorDeviceNodeFactory vendorDeviceNodeFactory, IOemDeviceNodeFactory oemDeviceNodeFactory, IUnknownDeviceNodeFactory unknownDeviceNodeFactory) : base(cancellationToken) 
{ 
if (targetObject == null) 
{ 
throw new ArgumentNullException(nameof(targetObject)); 
} if (deviceQuery == null) 
{ 
throw new ArgumentNullException(nameof(deviceQuery)); 
} if (timeProvider == null) 
{ 
throw new ArgumentNullException(nameof(timeProvider)); 
} if (log == null) 
{ 
throw new ArgumentNullException(nameof(log)); 
} if (vendor == null) 
{ 
throw new ArgumentNullException(nameof(vendor)); 
} if (vendorDeviceNodeFactory == null) 
{ 
throw new ArgumentNullException(nameof(vendorDeviceNodeFactory)); 
} if (oemDeviceNodeFactory == null) 
{ 
throw new ArgumentNullException(nameof(oemDeviceNodeFactory)); 
} if (unknownDeviceNodeFactory == null) 
{ 
throw new ArgumentNullException(nameof(unknownDeviceNodeFactory)); 
} m_targetObject = targetObject; 
m_deviceQuery = deviceQuery; 
m_timeProvider = timeProvider; 
m_log = log; 
m_vendor = vendor; 
m_vendorDeviceNodeFactory = vendorDeviceNodeFactory; 
m_oemDeviceNodeFactory = oemDeviceNodeFactory; 
m_unknownDeviceNodeFactory = unknownDeviceNodeFactory; 
}

public AddOrUpdateNodeResult Result => m_result;

protected override void DoPrepare() 
{ 
m_ipAddress = m_targetObject.IPAddress; 
// Cleared so a rerun that gets no response does not expose a previous response or result.
m_response = null;
m_result = null;
 }

protected override void DoExecute(ICommandStatusReporter commandStatusReporter) 
{ 
m_log.DebugFormat("About to get details from {0}.", m_ipAddress); 
// A device already marked inaccessible is skipped without a query; m_response stays null, so
// DoApply adds nothing.
if (m_targetObject.SNMPReachable == AccessibilityState.Inaccessible) 
{ 
m_log.DebugFormat("Can't get details from {0}: SNMPReachable == Inaccessible", m_ipAddress); 
return; }
 commandStatusReporter.ReportProgress(0, "Updating details using SNMP");
 try 
{ 
m_response = m_deviceQuery.GetBasicUnitData(m_ipAddress, m_targetObject.EffectiveSnmpReadCommunity, CancellationToken); 
// A null response leaves SNMPReachable unchanged; only a timeout marks the device inaccessible.
if (m_response != null) 
{ 
m_targetObject.SNMPReachable = AccessibilityState.Accessible; 
}
 } catch (TimeoutException) 
{ 
// Only TimeoutException is caught here; any other exception from the query leaves this method and
// skips the completion progress report.
m_log.DebugFormat("Getting details timed out for {0}", m_ipAddress);
 m_targetObject.SNMPReachable = AccessibilityState.Inaccessible; 
} m_log.DebugFormat("Finished getting details for {0}", m_ipAddress); 
commandStatusReporter.ReportProgress(100, "Details update completed");
 }

 protected override void DoApply() 
{ 
if (m_response == null) return;
 // The node passed in is freshly built, not m_targetObject. The timestamp is set on ResultingNode
 // as the network returns it, not on the freshly built node.
 m_result = m_targetObject.Network.AddOrUpdateNode(MakeDeviceNode(m_response), true); 
((IDeviceNode)m_result.ResultingNode).LastContactUtc = m_timeProvider.UtcNow; 
}

private IDeviceNode MakeDeviceNode(DeviceDetails deviceDetails) 
{ 
IDeviceNode newDevice; 
// The family match ignores case, so a reported family "abc" counts as supported when the list
// holds "ABC".
bool isSupported = m_vendor.Devices.SupportedFamilyStrings.Any(f => string.Equals(f, deviceDetails.Family, StringComparison.OrdinalIgnoreCase));

if (isSupported) 
{ 
// If device is not an OEM it is a Vendor 
if (!m_vendor.Devices.IsOem(deviceDetails.Model)) 
{ 
// Each node starts with an empty port array; this method copies only scalar details and VLAN ids,
// never ports.
var node = m_vendorDeviceNodeFactory.Create(m_targetObject.Network, new IVendorPort[] { }); 
node.IPAddress = m_ipAddress; 
node.Location = deviceDetails.Location; 
node.Hostname = deviceDetails.Hostname; 
node.Netmask = deviceDetails.Netmask; 
node.ChassisId = deviceDetails.LldpChassisId; 
node.AvailableMemory = deviceDetails.AvailableMemory; 
node.CpuUsage1 = deviceDetails.CpuUsage1;
node.CpuUsage5 = deviceDetails.CpuUsage5; 
node.CpuUsage15 = deviceDetails.CpuUsage15; 
node.FRNTMode = deviceDetails.FrntMode; 
node.DefaultGateway = deviceDetails.DefaultGateway; 
node.Model = deviceDetails.Model; 
node.SerialNumber = deviceDetails.SerialNumber; 
node.ChassisTemperature = deviceDetails.ChassisTemperature; 
node.SystemUptime = deviceDetails.SystemUptime; 
node.FirmwareVersion = deviceDetails.FirmwareVersion; 
node.FirmwareBackupVersion = deviceDetails.FirmwareBackupVersion; 
node.Family = deviceDetails.Family; 
// Power and alarm values stay null when the device did not report them; otherwise Map converts
// them from the service enum to the model enum.
node.Power1 = deviceDetails.Power1 == null ? (PowerState?)null : Map(deviceDetails.Power1.Value); 
node.Power2 = deviceDetails.Power2 == null ? (PowerState?)null : Map(deviceDetails.Power2.Value); 
node.SumAlarm = deviceDetails.AlarmState == null ? (AlarmState?)null : Map(deviceDetails.AlarmState.Value);
// Ids are added to the node's collection in the order the device reported them.
foreach (int vlanId in deviceDetails.VlanIds) 
{ 
node.VlanIds.Add(vlanId); 
}
newDevice = node; 
} 
// Else it is an OEM
 else 
{ 
// OEM nodes get no memory, CPU, temperature, uptime, power or alarm values. They take the
// self-test, operating-mode, network and session fields instead.
var node = m_oemDeviceNodeFactory.Create(m_targetObject.Network, new IOemPort[] { }); 
node.IPAddress = m_ipAddress; 
node.Location = deviceDetails.Location; 
node.Hostname = deviceDetails.Hostname; 
node.Netmask = deviceDetails.Netmask; 
node.ChassisId = deviceDetails.LldpChassisId; 
node.DefaultGateway = deviceDetails.DefaultGateway; 
node.Model = deviceDetails.Model; 
node.SerialNumber = deviceDetails.SerialNumber; 
node.FirmwareVersion = deviceDetails.FirmwareVersion; 
node.Family = deviceDetails.Family; 
node.SelfTest = deviceDetails.SelfTest; 
node.OperatingMode = deviceDetails.OperatingMode; 
node.NetworkRegistration = deviceDetails.NetworkRegistration; 
node.RfLevel = deviceDetails.RfLevel; 
node.NetworkProvider = deviceDetails.NetworkProvider; 
node.NetworkCellLocationId = deviceDetails.NetworkCellLocationId; 
node.NetworkCellId = deviceDetails.NetworkCellId; 
node.PacketNetworkConnectionState = deviceDetails.PacketNetworkConnectionState; 
node.PacketNetworkCurrentSessionTime = deviceDetails.PacketNetworkCurrentSessionTime; 
node.PacketNetworkTotalSessionTime = deviceDetails.PacketNetworkTotalSessionTime; 
node.CsdNetworkConnectionState = deviceDetails.CsdNetworkConnectionState; 
node.CsdNetworkSessions = deviceDetails.CsdNetworkSessions; 
node.CsdNetworkCurrentSessionTime = deviceDetails.CsdNetworkCurrentSessionTime; 
node.CsdNetworkTotalSessionTime = deviceDetails.CsdNetworkTotalSessionTime; 
foreach (int vlanId in deviceDetails.VlanIds) 
{ 
node.VlanIds.Add(vlanId); 
}
newDevice = node; 
} 
} 
// If device is not supported, create an unknown device 
else 
{ 
// Unknown nodes keep only identity and addressing fields, with no VLAN ids.
var node = m_unknownDeviceNodeFactory.Create(m_targetObject.Network, new IUnknownPort[] { }); 
node.IPAddress = m_ipAddress; 
node.Location = deviceDetails.Location; 
node.Hostname = deviceDetails.Hostname;
 node.ChassisId = deviceDetails.LldpChassisId; 
node.Netmask = deviceDetails.Netmask; 
node.DefaultGateway = deviceDetails.DefaultGateway; 
node.Model = deviceDetails.Model; 
node.SerialNumber = deviceDetails.SerialNumber; 
node.FirmwareVersion = deviceDetails.FirmwareVersion; 
node.Family = deviceDetails.Family; 
newDevice = node; 
}

return newDevice; 
}

/// <summary>
/// Converts by member name, not numeric value: a service member named X becomes the model member
/// named X. Enum.Parse throws ArgumentException if the model enum has no member with that name.
/// </summary>
private PowerState Map(DorroZa.Services.PowerState value) 
{ 
return (PowerState)Enum.Parse(typeof(PowerState), value.ToString()); 
}

/// <summary>
/// Uses the same name-based conversion for alarm states, with the same ArgumentException when the
/// names differ.
/// </summary>
private AlarmState Map(DorroZa.Services.AlarmState value) 
{ 
return (AlarmState)Enum.Parse(typeof(AlarmState), value.ToString()); 
} 
} 
}
