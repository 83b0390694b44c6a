/*
 * Answers device queries from the simulator's in-memory topology instead of a real network, so
 * callers see simulated devices as if they were queried over the wire. Each public method except
 * GetUptime runs inside a read or write transaction taken from the shared ISimulatorApplication,
 * and ConfigSet is the only one that changes the topology. Devices are mostly found by matching
 * the requested IP against their interface addresses, and the simulator host's own addresses get
 * special handling. Port counters, uptime and similar figures are fixed constants, values scaled
 * by port Id, or values derived from seconds since system start. Misses are reported differently
 * per method: null, an empty list, an ApplicationException or a TimeoutException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Services;
using DorroZa.Simulator.Models;
using Port = DorroZa.Services.Port;

namespace DorroZa.Simulator.SimulatedServices
{
    /// <summary>
    /// Simulated IDeviceQuery that reads devices, ports and links from the topology owned by the
    /// simulator application.
    /// </summary>
    public class SimulatedDeviceQuery : IDeviceQuery
    {
        /// <summary>
        /// Source of the topology and of the transactions that guard every topology access in this
        /// class; it must not be null.
        /// </summary>
        private readonly ISimulatorApplication m_simulatorApplication;

        /// <summary>
        /// Fails fast on a null application, so later methods can dereference it without checks.
        /// </summary>
        public SimulatedDeviceQuery(ISimulatorApplication simulatorApplication)
        {
            if (simulatorApplication == null)
            {
                throw new ArgumentNullException("simulatorApplication");
            }

            m_simulatorApplication = simulatorApplication;
        }


        /// <summary>
        /// Returns null in three cases: no host interface covers the IP, the IP is the host's own
        /// address, or no device with the MAC sits on that host's subnet.
        /// </summary>
        public IpConfigDetails GetDetails(IPAddress ip, MacAddress mac)
        {
            using (m_simulatorApplication.BeginReadTransaction())
            {
                // Picks the host interface whose address Includes the target IP; SingleOrDefault
                // throws if more than one host interface matches.
                var localInterface = m_simulatorApplication
                    .Topology
                    .DorroZaHost
                    .Interfaces
                    .SingleOrDefault(i => i.Address.Includes(ip));
                if (localInterface == null)
                {
                    return null;
                }

                //most ip config ops are performed by a host that has no ip address
                //that operation will return null which will tell the caller to fall back to mac-only operation
                if (localInterface.Address.IpAddress.Equals(ip))
                {
                    return null;
                }

                // Searches only the subnet attached to the chosen host interface, so a device with
                // the same MAC on another subnet is not found; Single throws unless exactly one
                // subnet has that host interface.
                var device =
                    m_simulatorApplication
                    .Topology
                    .Network
                    .Subnets
                    .Single(s => s.HostInterfaces.Any(i => i == localInterface))
                    .DeviceInterfaces
                    .Where(i => i.Device.BaseMac.Equals(mac))
                    .Select(i => i.Device)
                    .FirstOrDefault();
                if (device == null)
                {
                    return null;
                }

                // Null hostname and location become empty strings; the gateway is passed through
                // as stored.
                return new IpConfigDetails
                {
                    Hostname = device.Hostname ?? "",
                    Location = device.Location ?? "",
                    DefaultGateway = device.DefaultGateway
                };
            }
        }



        /// <summary>
        /// Rewrites the address of the device interface that currently holds ip, or creates one if
        /// none does; null gateway and null or empty hostname or location leave those values
        /// unchanged.
        /// </summary>
        public void ConfigSet(IPAddress ip, MacAddress mac, IPAddress newIp, IPAddress newNetmask, string hostname, string location, IPAddress gateway)
        {
            using (m_simulatorApplication.BeginWriteTransaction())
            {
                // The MAC must identify exactly one device, otherwise Single throws inside the
                // write transaction.
                var device = m_simulatorApplication
                    .Topology
                    .Devices
                    .Single(d => d.BaseMac == mac);

                // Interfaces without an address are skipped so the IP comparison never sees a null
                // address.
                var deviceInterface = device
                    .Vlans
                    .Where(v => v.Interface != null)
                    .Select(v => v.Interface)
                    .Where(i => i.Address != null)
                    .Where(i => Equals(i.Address.IpAddress, ip))
                    .FirstOrDefault();

                if (deviceInterface == null)
                {
                    // Fallback for a device with no interface on ip: the VLAN with the lowest Vid
                    // is used, and First throws if the device has no VLANs.
                    var firstVlan = device
                        .Vlans
                        .OrderBy(v => v.Vid)
                        .First();

                    // Replaces any interface already on that VLAN; Device is set so the gateway,
                    // location and hostname updates below reach the owning device.
                    deviceInterface = firstVlan.Interface = new DeviceInterface($"vlan{firstVlan.Vid}", new CidrAddress(newIp, newNetmask)) { Device = device };
                }

                // Runs for both found and newly created interfaces, so the found case also gets
                // the new IP and netmask.
                deviceInterface.Address = new CidrAddress(newIp, newNetmask);
                if (gateway != null)
                {
                    deviceInterface.Device.DefaultGateway = gateway;
                }
                if (!String.IsNullOrEmpty(location))
                {
                    deviceInterface.Device.Location = location;
                }
                if (!String.IsNullOrEmpty(hostname))
                {
                    deviceInterface.Device.Hostname = hostname;
                }
            }
        }


        /// <summary>
        /// Builds LLDP-style neighbour entries from the physical links of the device that owns
        /// deviceIp, returning an empty list for the host's own IP or an unknown IP.
        /// </summary>
        public IList<LldpConnectionItem> GetConnections(string snmpCommunity, IPAddress deviceIp, CancellationToken cancellationToken)
        {
            using (m_simulatorApplication.BeginReadTransaction())
            {
                var result = new List<LldpConnectionItem>();

                //if we're asking for this host only, return nothing
                if (m_simulatorApplication.Topology.DorroZaHost.Interfaces.Any(i => i.Address.IpAddress.Equals(deviceIp)))
                {
                    return result;
                }

                // SingleOrDefault throws if two devices share the IP, unlike the FirstOrDefault
                // lookups used for communication details.
                var device = m_simulatorApplication
                    .Topology
                    .Devices
                    .SingleOrDefault(d => d.Interfaces.Any(i => i.Address.IpAddress.Equals(deviceIp)));
                if (device == null)
                {
                    return result;
                }

                // This list holds links on either side of the device, but only
                // the ones that are up.
                var upConnections =
                    m_simulatorApplication.Topology.PhysicalNetwork.Connections
                    .Where(c => (c.LeftDevice == device || c.RightDevice == device) && c.Up)
                    .ToList();

                // Each link is reported from the queried device's side. For example, with device A
                // on the left and B on the right, querying A gives A's LeftPort.Id as the local
                // port, B's MAC as the chassis and B's RightPort.LldpPortId as the remote port.
                foreach (var con in upConnections)
                {
                    var remoteDevice = con.LeftDevice == device ?
                        con.RightDevice :
                        con.LeftDevice;

                    // Timestamp is always 0 for simulated neighbours.
                    result.Add(new LldpConnectionItem
                    {
                        LocalPortNumber = con.LeftDevice == device ?
                            con.LeftPort.Id :
                            con.RightPort.Id,
                        RemoteChassisId = LldpChassisId.MacAddress(remoteDevice.BaseMac),
                        RemotePortId = con.LeftDevice == device ?
                            con.RightPort.LldpPortId :
                            con.LeftPort.LldpPortId,
                        Timestamp = 0,
                    });
                }

                return result;
            }
        }


        /// <summary>
        /// Throws ApplicationException when no device has the IP or the device has no port with the
        /// requested name; when several devices share the IP, the first one is used.
        /// </summary>
        public CommunicationDetails GetCommunicationDetails(string snmpCommunity, IPAddress deviceIp, Port localPort, CancellationToken cancellationToken)
        {
            using (m_simulatorApplication.BeginReadTransaction())
            {
                var device = m_simulatorApplication
                    .Topology
                    .Devices
                    .FirstOrDefault(d => d.Interfaces.Any(i => Equals(i.Address.IpAddress, deviceIp)));
                if (device == null)
                {
                    throw new ApplicationException($"No such simulated device {deviceIp}");
                }

                // Ports are matched by name only; Id, label and type in the result come from the
                // caller's localPort, not from the simulated port.
                var simulatedPort = device
                    .Ports
                    .SingleOrDefault(p => Equals(p.PortName, localPort.PortName));
                if (simulatedPort == null)
                {
                    throw new ApplicationException($"No such port {localPort.PortName}");
                }

                // A port counts as up whenever it has any connection, without checking the
                // connection's Up flag that GetConnections filters on.
                var isPortUp = simulatedPort.Connection != null;

                // Traffic counters are fixed constants when the port is up and zero when it is
                // down; every error counter is zero either way.
                var result = new CommunicationDetails
                {
                    PortId = localPort.PortId,
                    PortLabel = localPort.PortName.ToString(),
                    PortType = localPort.PortType,
                    Link = isPortUp ? "Up" : "Down",
                    TotalBytesIn = CalculateInTotalBytes(simulatedPort),
                    TotalBytesOut = CalculateOutTotalBytes(simulatedPort),
                    BroadcastPacketsIn = isPortUp ? (int?)572 : 0,
                    MulticastPacketsIn = isPortUp ? (int?)364 : 0,
                    UnicastPacketsIn = isPortUp ? (int?)417 : 0,
                    BroadcastPacketsOut = isPortUp ? (int?)101 : 0,
                    MulticastPacketsOut = isPortUp ? (int?)97 : 0,
                    UnicastPacketsOut = isPortUp ? (int?)456 : 0,
                    DroppedPackets = (int?)0,
                    Fragments = (int?)0,
                    Oversize = (int?)0,
                    Undersize = (int?)0,
                    Jabber = (int?)0,
                    FrameChecksum = (int?)0,
                    Collisions = 0,
                    Packets64Octets = isPortUp ? (int?)543 : 0,
                    Packets65To127Octets = isPortUp ? (int?)603 : 0,
                    Packets128To255Octets = isPortUp ? (int?)93 : 0,
                    Packets256To511Octets = isPortUp ? (int?)23 : 0,
                    Packets512To1023Octets = (int?)0,
                    Packets1024To1518Octets = (int?)0,
                    AlignmentErrors = (uint?)0,
                    SingleCollisionFrames = (uint?)0,
                    MultipleCollisionFrames = (uint?)0,
                    SqeTestErrors = (uint?)0,
                    DeferredTransmissions = (uint?)0,
                    LateCollisions = (uint?)0,
                    ExcessiveCollisions = (uint?)0,
                    InternalMacTransmitErrors = (uint?)0,
                    CarrierSenseErrors = (uint?)0,
                    FrameTooLongs = (uint?)0,
                    InternalMacReceiveErrors = (uint?)0,
                    SymbolErrors = (uint?)0,
                    FcsErrors = (uint?)0,
                    SumErrors = (uint?)0,
                };


                return result;
            }

        }

        /// <summary>
        /// Builds one summary per requested port in the caller's order; one unknown port name
        /// throws and no partial list is returned.
        /// </summary>
        public IList<CommunicationSummary> GetCommunicationSummary(string snmpCommunity, IPAddress deviceIp, IList<Port> localPorts, CancellationToken cancellationToken)
        {
            using (m_simulatorApplication.BeginReadTransaction())
            {
                var device = m_simulatorApplication
                    .Topology
                    .Devices
                    .FirstOrDefault(d => d.Interfaces.Any(i => Equals(i.Address.IpAddress, deviceIp)));
                if (device == null)
                {
                    throw new ApplicationException($"No such simulated device {deviceIp}");
                }

                // Evaluated eagerly by ToList inside the read transaction, so no lazy query
                // outlives the lock.
                var result = localPorts
                    .Select(localPort =>
                    {
                        var simulatedPort = device
                            .Ports
                            .SingleOrDefault(p => Equals(p.PortName, localPort.PortName));
                        if (simulatedPort == null)
                        {
                            throw new ApplicationException($"No such port {localPort.PortName}");
                        }

                        // Standby is only possible for an up port; a disconnected M port reports
                        // Disabled even on a focal point.
                        var isPortUp = simulatedPort.Connection != null;
                        var isPortStandby = false;
                        // Only the M port of a focal point can be standby, and only while both
                        // its M and N ports have a connection. Every other port is either
                        // Operational or Disabled.
                        if (device.Frnt != null
                            && device.Frnt.Mode == FrntMode.FocalPoint
                            && Equals(localPort.PortName, device.Frnt.PortM.PortName))
                        {
                            // Both ring ports must exist on the device; a missing one is treated
                            // as broken FRNT configuration and throws. Example: on a focal point
                            // with M and N both connected, M is Standby and N is Operational; if N
                            // is disconnected, M becomes Operational.
                            var portM = device.Ports.SingleOrDefault(p => Equals(p.PortName, device.Frnt.PortM.PortName));
                            var portN = device.Ports.SingleOrDefault(p => Equals(p.PortName, device.Frnt.PortN.PortName));
                            if (portM == null)
                            {
                                throw new ApplicationException($"No such port Frnt config {device.Frnt.PortM.PortName}");
                            }
                            if (portN == null)
                            {
                                throw new ApplicationException($"No such port in Frnt config {device.Frnt.PortN.PortName}");
                            }
                            if (portM.Connection != null && portN.Connection != null)
                            {
                                isPortStandby = true;
                            }
                        }

                        // Speed, duplex and SNR depend only on port type and link state: Ethernet
                        // ports report SNR 15 when up and 0 when down, and all other types report
                        // -999.
                        return new CommunicationSummary
                        {
                            PortName = localPort.PortName,
                            PortType = localPort.PortType,
                            PortId = localPort.PortId,
                            Link = isPortUp ? "Up" : "Down",
                            State = isPortUp ? (isPortStandby ? "Standby" : "Operational") : "Disabled",
                            Speed = localPort.PortType == PortType.Ethernet ? 9272000ul : 100000000ul,
                            Duplex = isPortUp ? "Full" : "Half",
                            SNR = localPort.PortType == PortType.Ethernet ? (isPortUp ? 15 : 0) : -999,
                            FcsErrors = (uint?)0,
                            TotalBytesIn = CalculateInTotalBytes(simulatedPort),
                            TotalBytesOut = CalculateOutTotalBytes(simulatedPort),
                        };
                    })
                    .ToList();

                return result;
            }
        }



        /// <summary>
        /// Fabricated byte count that grows with port Id: a connected port with Id 4 gives 22503 *
        /// 4 = 90012; a port with no connection gives 0.
        /// </summary>
        private long CalculateInTotalBytes(Models.Port port)
        {
            return port.Connection != null ? 22503 * port.Id : 0;
        }

        /// <summary>
        /// Same scheme as the inbound count with a different factor: Id 4 gives 60433 * 4 = 241732.
        /// </summary>
        private long CalculateOutTotalBytes(Models.Port port)
        {
            return port.Connection != null ? 60433 * port.Id : 0;
        }

        /// <summary>
        /// Uptime in seconds since system start, from Environment.TickCount milliseconds divided by
        /// 1000; no transaction is taken because the topology is not read.
        /// </summary>
        public long? GetUptime(IPAddress peer, string readCommunity)
        {
            return Environment.TickCount / 1000;
        }

        /// <summary>
        /// Reports an unreachable peer by throwing TimeoutException, both for the simulator host's
        /// own IP and when zero or several devices own the IP.
        /// </summary>
        public DeviceDetails GetBasicUnitData(IPAddress peer, string readCommunity, CancellationToken cancellationToken)
        {
            using (m_simulatorApplication.BeginReadTransaction())
            {

                if (m_simulatorApplication
                    .Topology
                    .DorroZaHost
                    .Interfaces
                    .Any(i => i.Address.IpAddress.Equals(peer)))
                {
                    throw new TimeoutException();
                }

                // Collects every matching device so that duplicates can be rejected below rather
                // than thrown by SingleOrDefault.
                var matchingDevices =
                    m_simulatorApplication
                    .Topology
                    .Devices
                    .Where(d => d.Interfaces.Any(i => i.Address.IpAddress.Equals(peer)))
                    .ToList();
                if (matchingDevices.Count == 0 || matchingDevices.Count > 1)
                {
                    throw new TimeoutException();
                }

                var simulatedDevice = matchingDevices.Single();
                // The netmask is taken from the interface that owns the peer IP, because a device
                // can have interfaces on different subnets.
                var simulatedInterface = simulatedDevice.Interfaces.First(i => i.Address.IpAddress.Equals(peer));

                // Memory and CPU figures are fixed; uptime uses the same seconds-since-start value
                // as GetUptime.
                var result = new DeviceDetails
                {
                    Location = simulatedDevice.Location,
                    Hostname = simulatedDevice.Hostname,
                    Model = simulatedDevice.Model,
                    Family = simulatedDevice.Family,
                    SerialNumber = simulatedDevice.SerialNumber,
                    LldpChassisId = LldpChassisId.MacAddress(simulatedDevice.BaseMac),
                    FirmwareVersion = simulatedDevice.FirmwareVersion,
                    SystemUptime = Environment.TickCount / 1000,
                    AvailableMemory = 25936,
                    CpuUsage1 = 11,
                    CpuUsage5 = 11,
                    CpuUsage15 = 5,
                    FrntMode = GenerateFrntMode(simulatedDevice),
                    DefaultGateway = simulatedDevice.DefaultGateway,
                    ChassisTemperature = simulatedDevice.CurrentTemperature,
                    Netmask = simulatedInterface.Address.Netmask,
                    VlanIds = new List<int>(simulatedDevice.Vlans.Select(vlan => (int)vlan.Vid))
                };
                return result;
            }
        }

        /// <summary>
        /// Any mode other than FocalPoint is reported as Member whenever FRNT is configured.
        /// </summary>
        private FrntMode GenerateFrntMode(Device device)
        {
            // No FRNT configuration means the ring is reported as Disabled.
            if (device.Frnt == null)
            {
                return FrntMode.Disabled;
            }
            else if (device.Frnt.Mode == FrntMode.FocalPoint)
            {
                return FrntMode.FocalPoint;
            }
            else
            {
                return FrntMode.Member;
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the peer is the host, is not owned by exactly one
        /// device, or belongs to a device whose model does not contain the marker checked below.
        /// </summary>
        public DeviceDetails GetGaldezoBasicUnitData(IPAddress peer, string readCommunity, CancellationToken cancellationToken)
        {
            using (m_simulatorApplication.BeginReadTransaction())
            {

                if (m_simulatorApplication
                    .Topology
                    .DorroZaHost
                    .Interfaces
                    .Any(i => i.Address.IpAddress.Equals(peer)))
                {
                    return null;
                }

                // SingleOrDefault still throws if several devices share the IP.
                var simulatedDevice =
                    m_simulatorApplication
                    .Topology
                    .Devices
                    .SingleOrDefault(d => d.Interfaces.Any(i => i.Address.IpAddress.Equals(peer)));
                if (simulatedDevice == null)
                {
                    return null;
                }

                // Only models containing this marker get these details; other devices are treated
                // as not answering.
                if (!simulatedDevice.Model.Contains("MRD"))
                {
                    return null;
                }

                // The mode flips with each second since system start: even seconds give Packet,
                // odd seconds give CSD, and the Packet and CSD fields below are filled only for
                // the matching mode.
                var simOperatingFirmware = (Environment.TickCount / 1000 % 2) == 0 ? "Packet" : "CSD";

                // Most values are derived from seconds since system start, which is read again for
                // each field, so fields may come from adjacent seconds. At 1234 s the serial ends
                // in 235 (1234 % 999), self-test is Passed (1234 % 99 = 46), temperature is 9
                // (1234 % 49) and session times are 1234.
                var result = new DeviceDetails
                {
                    Location = simulatedDevice.Location,
                    Hostname = simulatedDevice.Hostname,
                    Model = simulatedDevice.Model,
                    Family = simulatedDevice.Family,
                    SerialNumber = "MRD00" + (Environment.TickCount / 1000 % 999).ToString(CultureInfo.InvariantCulture),
                    SystemUptime = Environment.TickCount / 1000,
                    FirmwareVersion = DorroZa.Common.Version.Parse("1.4"),

                    SelfTest = (Environment.TickCount / 1000 % 99) == 0 ? "Failed" : "Passed",
                    ChassisTemperature = Environment.TickCount / 1000 % 49,

                    OperatingMode = simOperatingFirmware,

                    NetworkRegistration = ((Environment.TickCount / 1000 % 2) == 0) ? "Yes" : "No",
                    RfLevel = Environment.TickCount / 1000 % 99,
                    NetworkProvider = "Stark Industries",
                    NetworkCellLocationId = "47",
                    NetworkCellId = "11",

                    PacketNetworkConnectionState = simOperatingFirmware == "Packet" ? ((Environment.TickCount / 1000 % 2) == 0 ? "Connected" : "Connecting") : "",
                    PacketNetworkCurrentSessionTime = simOperatingFirmware == "Packet" ? (Environment.TickCount / 1000 % 9999) : 0,
                    PacketNetworkTotalSessionTime = simOperatingFirmware == "Packet" ? (Environment.TickCount / 1000 % 9999) : 0,

                    CsdNetworkConnectionState = simOperatingFirmware == "CSD" ? ((Environment.TickCount / 1000 % 2) == 0 ? "Online" : "Ringing") : "",
                    CsdNetworkSessions = simOperatingFirmware == "CSD" ? (Environment.TickCount / 1000 % 33) : 0,
                    CsdNetworkCurrentSessionTime = simOperatingFirmware == "CSD" ? (Environment.TickCount / 1000 % 9999) : 0,
                    CsdNetworkTotalSessionTime = simOperatingFirmware == "CSD" ? (Environment.TickCount / 1000 % 9999) : 0,
                };
                return result;
            }
        }
    }
}
