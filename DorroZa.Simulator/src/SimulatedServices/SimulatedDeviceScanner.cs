/*
 * Answers device-scan requests from the simulated topology instead of the real network. ICMP scans
 * match each address to a host or device interface. IpConfig scans list vendor devices that have
 * VLANs and firmware not fulfilling version 5.0.0. Port queries map the ports of the device owning
 * an address into scan results. Every method reads the topology inside a read transaction from the
 * simulator application. Because the two scan methods are iterators, their transaction is taken
 * only when enumeration starts and is held until enumeration finishes or the enumerator is
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using DorroZa.Common;
using DorroZa.Services;
using DorroZa.Simulator.Models;
using VendorBranding;
using Port = DorroZa.Services.Port;
using Version = DorroZa.Common.Version;

namespace DorroZa.Simulator.SimulatedServices
{
    public class SimulatedDeviceScanner : IDeviceScanner
    {
        private readonly ISimulatorApplication m_simulatorApplication;
        private readonly IVendor m_vendor;

        public SimulatedDeviceScanner(ISimulatorApplication simulatorApplication, IVendor vendor)
        {
            if (simulatorApplication == null)
            {
                throw new ArgumentNullException("simulatorApplication");
            }
            if (vendor == null)
            {
                throw new ArgumentNullException("vendor");
            }
            m_simulatorApplication = simulatorApplication;
            m_vendor = vendor;
        }

        public IEnumerable<IcmpScannedDevice> IcmpScan(IEnumerable<IPAddress> addresses)
        {
            using (m_simulatorApplication.BeginReadTransaction())
            {
				foreach (var ip in addresses)
                {
                    // Only the first subnet whose range includes the address is searched, so later
                    // overlapping subnets are ignored. An address outside every subnet yields
                    // nothing.
                    var network = m_simulatorApplication.Topology.Network.Subnets.FirstOrDefault(s => s.Address.Includes(ip));
                    if (network == null)
                    {
                        continue;
                    }

                    // Host interfaces are checked first and win over a device interface with the
                    // same address. SingleOrDefault throws if two host interfaces in this subnet
                    // share the address.
                    var hostInterface = network.HostInterfaces.SingleOrDefault(i => i.Address.IpAddress.Equals(ip));
                    if (hostInterface != null)
                    {
                        yield return new IcmpScannedDevice
                        {
                            IP = hostInterface.Address.IpAddress,
                            ArpMAC = hostInterface.Mac,
                        };
                        continue;
                    }

                    // A device interface is reported with its owning device's base MAC, not a
                    // per-interface MAC.
                    var deviceInterface = network.DeviceInterfaces.SingleOrDefault(i => i.Address.IpAddress.Equals(ip));
                    if (deviceInterface != null)
                    {
                        yield return new IcmpScannedDevice
                        {
                            IP = deviceInterface.Address.IpAddress,
                            ArpMAC = deviceInterface.Device.BaseMac,
                        };
                    }
                }
            }
        }

        public IEnumerable<IpConfigScannedDevice> IpConfigScan(IPAddress networkAdapterAddress)
        {
            // From the Simulator we deliberately do not scan host interfaces as they do not respond (so far as IpConfig's ProbeDevices are concerned) because this is most likely an Admin testing these features. 
            // Besides, the Host network interfaces are not taldevik devices (it's DorroZa)
            using (m_simulatorApplication.BeginReadTransaction())
            {
                // Tracks device Ids already yielded, so if the topology lists the same Id twice,
                // only the first device is returned.
                var seenDevices = new HashSet<string>();
                foreach (var device in
                    m_simulatorApplication.Topology.Devices.Where(d => d.Vlans.Any()).Where(IsIpConfigRespondingDevice))
                {
                    if (!seenDevices.Contains(device.Id))
                    {
                        seenDevices.Add(device.Id);
                        yield return new IpConfigScannedDevice
                        {
                            IP = device.Interfaces.FirstOrDefault()?.Address.IpAddress ?? IPAddress.Parse("0.0.0.0"),
                            Netmask = device.Interfaces.FirstOrDefault()?.Address.Netmask ?? IPAddress.Parse("0.0.0.0"),
                            LldpChassisId = LldpChassisId.MacAddress(device.BaseMac),
                            Firmware = device.FirmwareVersion
                        };
                    }
                }
            }
        }

        private bool IsIpConfigRespondingDevice(Device device)
        {
            // A device counts only if its model is a vendor device and its firmware version does
            // not fulfil 5.0.0.
            return m_vendor.Devices.IsVendorDevice(device.Model) && !device.FirmwareVersion.Fullfills(Version.Parse("5.0.0"));
        }

        /// <summary>
        /// Returns an empty array for an address of the DorroZa host itself or for an address no
        /// device owns. The device lookup uses SingleOrDefault, so it throws if two devices share
        /// the address.
        /// </summary>
        public IEnumerable<Port> GetPorts(IDeviceReference deviceReference, CancellationToken cancellationToken)
        {
            using (m_simulatorApplication.BeginReadTransaction())
            {
                if (
                    m_simulatorApplication.Topology.DorroZaHost.Interfaces.Any(
                        i => i.Address.IpAddress.Equals(deviceReference.IpAddress)))
                {
                    // The netblink.dorroza selects deviceReferences beased on the BaseMac invariably resulting in ChassisId and IPs mixed
                    // but whatever, all we need here is to prevent logwatch to invoke getports on the marked-as-OFF host interface of the Simulator application  
                    return new Port[0];
                }
                
                // didn't notice that the ChassisId param is ignored
                var device =
                    m_simulatorApplication.Topology.Devices.SingleOrDefault(
                        d => d.Interfaces.Any(i => i.Address.IpAddress.Equals(deviceReference.IpAddress)));

                if (device == null)
                {
                    return new Port[0];
                }

                // ToList builds the ports while the read transaction is still held. Ports are
                // ordered by Id, and InterfaceIndex is Id + 4095, so port 1 gets 4096 and port 3
                // gets 4098. Only DSL ports get the DslCable physical layer.
                return device.Ports.OrderBy(p => p.Id).Select(port => new Port
                {
                    PortId = port.LldpPortId,
                    PortType = port.Type,
                    PortName = port.PortName,
                    PortNumber = port.Id,
                    ChassisId = deviceReference.ChassisId,
                    InterfaceIndex = port.Id + 4096 - 1,
                    PhysicalLayer = port.Type == PortType.Dsl ? PhysicalLayer.DslCable : PhysicalLayer.Unknown
                }).ToList();
            }
        }
    }
}
