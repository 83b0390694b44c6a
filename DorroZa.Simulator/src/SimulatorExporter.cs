/*
 * Converts a discovered network model into an XML topology file for the simulator. The public
 * Export first keeps only device nodes whose chassis ID is a MAC address and turns them into
 * simulator devices. It then indexes those devices by chassis ID so that link endpoints can be
 * resolved, builds the host interfaces, and maps each discovered link to a simulator connection.
 * Links whose devices were not exported are dropped. The private Export overload then serialises
 * the resulting Topology through the Make*Element helpers into one document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Simulator.Models;
using Connection = DorroZa.Simulator.Models.Connection;
using DorroZaConnection = DorroZa.Simulator.Models.DorroZaConnection;
using Port = DorroZa.Simulator.Models.Port;

namespace DorroZa.Simulator {
    public class SimulatorExporter : ISimulatorExporter {
        public void Export(INetwork network, CidrAddress selectedHostInterface, IEnumerable<InterfaceDescriptor> hostInterfaceDescriptors, string targetPath) {
            // Select(MakeDevice) uses the index overload, so device IDs are the 0-based positions
            // among the kept nodes. For example, if the second node lacks a MAC chassis ID, the
            // third node becomes device "1".
            var simDevices = network.Nodes.OfType<IDeviceNode>()
                .Where(d => d.ChassisId != null && d.ChassisId.Type == LldpChassisIdType.MacAddress)
                .Select(MakeDevice).ToList();

            // The key is rebuilt from BaseMac, which MakeDevice built from ChassisId.Value, so
            // connection endpoints can be looked up by their ChassisId. ToDictionary throws if two
            // kept devices share a chassis MAC.
            var simDevicesByChassisId = simDevices.ToDictionary(d => LldpChassisId.MacAddress(d.BaseMac), d => d);

            // Only the first address of each descriptor is used. First throws for a descriptor
            // with no addresses.
            var simHostInterfaces = hostInterfaceDescriptors.Select(d => new HostInterface(d.Name, d.Addresses.First(), d.Mac)).ToArray();
            // Falls back to the first host interface when none has the selected address. First
            // throws when there are no host interfaces at all.
            var simSelectedHostInterface = simHostInterfaces.FirstOrDefault(i => i.Address == selectedHostInterface) ?? simHostInterfaces.First();

            // Aggregate links are flattened into their member port links, so each physical cable
            // becomes its own Connection. Null results are links whose endpoints are not among the
            // exported devices.
            var physicalNetwork = new PhysicalNetwork(
                network.Connections.OfType<IAggregatePortConnection>().SelectMany(p => p.PortConnections)
                    .Select(p => PossiblyMakeConnection(p, simDevicesByChassisId))
                    .Where(c => c != null),
                network.Connections.OfType<IDorroZaConnection>().Select(c => PossiblyMakeDorroZaConnection(c, simDevicesByChassisId, simSelectedHostInterface))
                    .Where(c => c != null));

            var dorroZaHost = new DorroZaHost(simHostInterfaces);

            Export(new Topology(dorroZaHost, simDevices, physicalNetwork), targetPath);
        }

        #region Export

        /// <summary>
        /// XDocument.Save writes to the file at targetPath, replacing any existing content.
        /// </summary>
        void Export(Topology topology, string targetPath) {
            var doc = new XDocument(
                new XElement(
                    "Topology",
                    new XAttribute("Version", "1"),
                    MakeDorroZaHostElement(topology.DorroZaHost),
                    MakeDevicesElement(topology.Devices),
                    MakePhysicalNetworkElement(topology.PhysicalNetwork)
                )
            );

            doc.Save(targetPath);
        }

        XElement MakeDorroZaHostElement(DorroZaHost dorroZaHost) {
            return new XElement(
                "DorroZaHost",
                new XElement(
                    "Interfaces",
                    dorroZaHost.Interfaces.Select(MakeInterfaceElement).Cast<Object>().ToArray()
                )
            );
        }

        XElement MakeInterfaceElement(HostInterface @interface) {
            return new XElement(
                "Interface",
                new XAttribute("Name", @interface.Name),
                new XAttribute("Address", @interface.Address.ToString()),
                new XAttribute("Mac", @interface.Mac.ToString())
            );
        }

        XElement MakeDevicesElement(IList<Device> devices) {
            return new XElement(
                "Devices",
                devices.Select(MakeDeviceElement).Cast<Object>().ToArray()
            );
        }

        /// <summary>
        /// The Interfaces element lists only interfaces reachable through a VLAN. The Snmp
        /// communities are fixed values rather than taken from the device.
        /// </summary>
        XElement MakeDeviceElement(Device device) {
            return new XElement(
                "Device",
                new XElement("Interfaces",
                    device.Vlans.Where(vlan => vlan.Interface != null).Select(vlan => vlan.Interface).Select(MakeDeviceInterfaceElement).OfType<Object>().ToArray()),
                new XElement(
                    "Ports",
                    device.Ports.Select(MakePortElement).OfType<Object>().ToArray()
                ),
                new XElement(
                    "Vlans",
                    device.Vlans.Select(MakeVlanElement).OfType<Object>().ToArray()
                ),
                new XElement(
                    "Snmp",
                    new XAttribute("ReadCommunity", "public"),
                    new XAttribute("TrapCommunity", "trap")
                ),
                new XAttribute("Id", device.Id),
                new XAttribute("BaseMac", device.BaseMac),
                new XAttribute("Family", device.Family),
                new XAttribute("Model", device.Model),
                new XAttribute("Hostname", device.Hostname),
                new XAttribute("Location", device.Location),
                new XAttribute("Firmware", device.FirmwareVersion),
                new XAttribute("SerialNumber", device.SerialNumber)
            );
        }

        XElement MakeDeviceInterfaceElement(DeviceInterface @interface) {
            return new XElement(
                "Interface",
                new XAttribute("Name", @interface.Name),
                new XAttribute("Address", @interface.Address)
            );
        }

        XElement MakePortElement(Port port) {
            var element = new XElement(
                "Port",
                new XAttribute("Id", port.Id),
                new XAttribute("LldpId", $"{port.LldpPortId.Type}:{port.LldpPortId.Value}"),
                new XAttribute("Description", port.PortName)
            );

            // The Type attribute is written only for non-Ethernet ports, so a reader should treat
            // its absence as Ethernet.
            if (port.Type != PortType.Ethernet) {
                element.Add(new XAttribute("Type", port.Type));
            }

            return element;
        }

        /// <summary>
        /// Priority is omitted when disabled and otherwise written as its numeric enum value.
        /// Interface refers to a device interface by its Name.
        /// </summary>
        XElement MakeVlanElement(Vlan vlan) {
            var element = new XElement(
                "Vlan",
                new XAttribute("Vid", vlan.Vid),
                new XAttribute("IgmpSnoopingEnabled", vlan.IgmpSnoopingEnabled ? "true" : "false")
            );

            if (vlan.Priority != VlanPriority.Disabled) {
                element.Add(new XAttribute("Priority", (int) vlan.Priority));
            }

            if (vlan.Interface != null) {
                element.Add(new XAttribute("Interface", vlan.Interface.Name));
            }

            element.Add(
                vlan.PortConfigurations.Select(MakeVlanPortConfiguration).Cast<Object>().ToArray()
            );

            return element;
        }

        XElement MakeVlanPortConfiguration(VlanPortConfiguration portConfiguration) {
            return new XElement("PortConfiguration",
                new XAttribute("PortId", portConfiguration.Port.Id),
                new XAttribute("Mode", portConfiguration.Mode.ToString())
            );
        }

        /// <summary>
        /// Host links are written before device-to-device links inside the single Connections
        /// element.
        /// </summary>
        XElement MakePhysicalNetworkElement(PhysicalNetwork physicalNetwork) {
            return new XElement(
                "PhysicalNetwork",
                new XElement("Connections",
                    physicalNetwork.DorroZaConnections.Select(MakeDorroZaConnectionElement).Concat(
                        physicalNetwork.Connections.Select(MakeConnectionElement)
                    ).Cast<Object>().ToArray()
                )
            );
        }

        /// <summary>
        /// Devices and ports are referenced by their generated IDs, which matches the Id attributes
        /// written by MakeDeviceElement and MakePortElement.
        /// </summary>
        XElement MakeDorroZaConnectionElement(DorroZaConnection dorroZaConnection) {
            var element = new XElement(
                "DorroZaConnection",
                new XAttribute("Interface", dorroZaConnection.Interface.Name),
                new XAttribute("Device", dorroZaConnection.Device.Id),
                new XAttribute("Port", dorroZaConnection.Port.Id)
            );

            return element;
        }

        /// <summary>
        /// Up is written as lowercase "true" or "false" text, the same as IgmpSnoopingEnabled.
        /// </summary>
        XElement MakeConnectionElement(Connection connection) {
            return new XElement(
                "Connection",
                new XAttribute("LeftDevice", connection.LeftDevice.Id),
                new XAttribute("LeftPort", connection.LeftPort.Id),
                new XAttribute("RightDevice", connection.RightDevice.Id),
                new XAttribute("RightPort", connection.RightPort.Id),
                new XAttribute("Up", connection.Up ? "true" : "false")
            );
        }

        #endregion

        /// <summary>
        /// Returns null when either endpoint device has no chassis ID or was not exported, for
        /// example a non-MAC chassis. The caller drops those nulls.
        /// </summary>
        Connection PossiblyMakeConnection(IPortConnection conn, IDictionary<LldpChassisId, Device> devicesByChassisId) {
            if (conn.SourcePort.Device.ChassisId == null || conn.TargetPort.Device.ChassisId == null || !devicesByChassisId.TryGetValue(conn.SourcePort.Device.ChassisId, out var sourceDevice) || !devicesByChassisId.TryGetValue(conn.TargetPort.Device.ChassisId, out var targetDevice)) {
                return null;
            }

            // Ports are matched by name. If the named port was filtered out in MakeDevice (non-MAC
            // port ID, or an aggregate), First throws rather than skipping the link.
            var sourcePort = sourceDevice.Ports.First(p => Object.Equals(p.PortName, conn.SourcePort.Name));
            var targetPort = targetDevice.Ports.First(p => Object.Equals(p.PortName, conn.TargetPort.Name));

            // Every exported link is marked up.
            return new Connection(sourceDevice, sourcePort, targetDevice, targetPort, true);
        }

        /// <summary>
        /// Returns null when the target device was not exported. Otherwise the link is always
        /// attached to the selected host interface, whichever host interface the discovered link
        /// used.
        /// </summary>
        DorroZaConnection PossiblyMakeDorroZaConnection(IDorroZaConnection conn, IDictionary<LldpChassisId, Device> devicesByChassisId, HostInterface selectedHostInterface) {
            if (conn.Target.ChassisId == null || !devicesByChassisId.TryGetValue(conn.Target.ChassisId, out var targetDevice)) {
                return null;
            }

            // Same name matching as in PossiblyMakeConnection. First throws if the named port was
            // filtered out of the device.
            var targetPort = targetDevice.Ports.First(p => Object.Equals(p.PortName, conn.DevicePort.Name));

            return new DorroZaConnection(selectedHostInterface, targetDevice, targetPort);
        }

        /// <summary>
        /// Each device gets a single interface named "vlan1" built from its management IP and
        /// netmask. That interface is placed on VLAN 1.
        /// </summary>
        Device MakeDevice(IDeviceNode device, int simDeviceId) {
            var simDeviceInterface = new DeviceInterface("vlan1", new CidrAddress(device.IPAddress, device.Netmask));

            var simPorts = device.Ports
                .Where(p => p.PortId.Type == LldpPortIdType.MacAddress)      // keep only the ports with mac as port ID
                .Where(p => p.Type == PortType.Ethernet || p.Type == PortType.Dsl)   // keep only Ethernet and DSL ports, no aggregates
                .Select(MakePort)
                .ToArray();

            // Every kept port becomes an untagged member of VLAN 1, so all ports share the one
            // VLAN.
            var simPortConfigurations = simPorts.Select(port => new VlanPortConfiguration(port, VlanPortConfiguration.PortMode.Untagged)).ToArray();

            // Text fields that are null become empty strings, because XAttribute rejects a null
            // value during serialisation.
            return new Device(
                simDeviceId.ToString(),
                device.Family ?? "",
                device.Model ?? "",
                device.Hostname ?? "",
                device.Location ?? "",
                device.FirmwareVersion ?? Common.Version.Parse(""),
                new MacAddress(device.ChassisId.Value),
                simPorts,
                null,
                device.DefaultGateway,
                device.SerialNumber ?? "",
                new Vlan[]{
                    new Vlan(1u, simDeviceInterface, simPortConfigurations) 
                }
            );
        }

        /// <summary>
        /// The ID comes from Select's index overload, so it is the 0-based position among the
        /// filtered ports. For example, ports [A (MAC, Ethernet), B (aggregate), C (MAC, Ethernet)]
        /// give A = 0 and C = 1.
        /// </summary>
        Port MakePort(IPort port, int simPortId) => new Port(simPortId, port.PortId, port.Name, port.Type);
    }
}
