/*
 * Assembles a project, with its physical and logical networks, from the model's factories. It also
 * offers shortcuts to create devices, add them and link their ports. Devices are built against the
 * network but join it only when Add or AddOrUpdateNode is called. Link and LinkPc go through the
 * network so that its own bookkeeping runs. No node, physical or logical, gets any attached
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using Logical = DorroZa.Models.LogicalNetwork;

namespace DorroZa.Tests.Models
{
    /// <summary>
    /// Builds projects and devices through the model's own factories, wired as the GUI's
    /// container wires them.
    /// </summary>
    internal class ModelKit
    {
        /// <summary>
        /// A single instance serves both the physical and the logical factories, since it
        /// implements both attached-object interfaces.
        /// </summary>
        private readonly NoAttachedObjects m_attached = new NoAttachedObjects();
        private readonly VendorBranding.IVendor m_vendor = new DorroZa.Vendor.Branding();

        public ModelKit()
        {
            var physicalFactory = new NetworkFactory(new PortConnectionFactory(), new AggregatePortConnectionFactory(), new GraphFactory(), new DorroZaConnectionFactory());
            var logicalFactory = new Logical.NetworkFactory(new Logical.LayerFactory(new Logical.DeviceNodeFactory(m_attached), new Logical.ConnectionFactory(), new Logical.LayerNodeFactory(m_attached)));
            var settings = new ProjectSettingsFactory().Create("public", false, DateTime.Today, TimeSpan.FromDays(1), false,
                new FirmwareUpgradeSettings(1, TimeSpan.Zero), false, 60m, new AlarmMonitoringSettings(), false, new SyslogSettings());
            // The project owns both networks. Network below is therefore the project's physical
            // network, and any logical view created from Project observes it.
            Project = new ProjectFactory(physicalFactory, logicalFactory).Create("work", settings);
        }

        public IProject Project { get; }

        public INetwork Network => Project.PhysicalNetwork;

        public IDorroZaNode AddPc()
        {
            // A PC node is created against the network and then added, the same two steps as
            // VendorDevice followed by Add.
            var pc = new DorroZaNodeFactory(m_attached).Create(Network);
            Network.AddOrUpdateNode(pc);
            return pc;
        }

        /// <summary>
        /// A scanned vendor device with Ethernet ports 1..portCount, not yet added to the network.
        /// </summary>
        public IVendorDeviceNode VendorDevice(string ip, string chassisMac = null, int portCount = 4)
        {
            var factory = new VendorPortFactory();
            // Each port gets a fresh random LLDP port id, so no two ports in a kit share one. The
            // port number n also fills two other numeric arguments.
            var ports = Enumerable.Range(1, portCount).Select(n => factory.Create(
                new SingleGenericPortName(PortType.Ethernet, n.ToString()), PortType.Ethernet,
                new LldpPortId(LldpPortIdType.LocallyAssigned, Guid.NewGuid().ToString()), false, n, PhysicalLayer.EthernetCopper, n));
            var device = new VendorDeviceNodeFactory(new GuidProvider(), m_attached, m_vendor).Create(Network, ports.ToList());
            Describe(device, ip, chassisMac);
            return device;
        }

        public IUnknownDeviceNode UnknownDevice(string ip, int portCount = 2)
        {
            var factory = new UnknownPortFactory();
            // The unknown-port factory takes its arguments in a different order from the vendor
            // one: the number comes before the boolean, and the physical layer is Unknown.
            var ports = Enumerable.Range(1, portCount).Select(n => factory.Create(
                new SingleGenericPortName(PortType.Ethernet, n.ToString()), PortType.Ethernet,
                new LldpPortId(LldpPortIdType.LocallyAssigned, Guid.NewGuid().ToString()), n, false, PhysicalLayer.Unknown, n));
            var device = new UnknownDeviceNodeFactory(new GuidProvider(), m_attached, m_vendor).Create(Network, ports.ToList());
            Describe(device, ip, null);
            return device;
        }

        /// <summary>
        /// Returns the argument itself with its concrete type, so creation and addition chain. If
        /// AddOrUpdateNode merges the node into an existing one, the caller still gets the
        /// argument, not the node kept by the network.
        /// </summary>
        public T Add<T>(T node) where T : INetworkNode
        {
            Network.AddOrUpdateNode(node);
            return node;
        }

        /// <summary>
        /// Links port a of one device to port b of another, as the connect dialog does.
        /// </summary>
        public IPortConnection Link(IDeviceNode left, int a, IDeviceNode right, int b, bool up = true)
        {
            // Port numbers are 1-based, so port 1 is Ports[0]. The network, not the kit, decides
            // whether an existing link between these ports is reused.
            return Network.SetPortConnection(up, left.Ports[a - 1], right.Ports[b - 1]);
        }

        public IDorroZaConnection LinkPc(IDorroZaNode pc, IDeviceNode device, int port)
        {
            // The PC connection is built here and then added. Port links, by contrast, are created
            // by the network itself.
            var connection = new DorroZaConnectionFactory().Create(pc, device, device.Ports[port - 1]);
            Network.AddConnection(connection);
            return connection;
        }

        /// <summary>
        /// ChassisId is left unset when chassisMac is null, and the merge tests rely on that to
        /// make devices match by address.
        /// </summary>
        private static void Describe(IDeviceNode device, string ip, string chassisMac)
        {
            device.IPAddress = IPAddress.Parse(ip);
            if (chassisMac != null)
                device.ChassisId = new LldpChassisId(LldpChassisIdType.MacAddress, chassisMac);
        }

        /// <summary>
        /// Both interfaces declare a parameterless Create that differs only in return type, so each
        /// is implemented explicitly. Each returns an empty array.
        /// </summary>
        private class NoAttachedObjects : IAttachedObjectConstructorsFactory, Logical.IAttachedObjectConstructorsFactory
        {
            IEnumerable<Func<INetworkNode, object>> IAttachedObjectConstructorsFactory.Create() => new Func<INetworkNode, object>[0];

            IEnumerable<Func<Logical.INode, object>> Logical.IAttachedObjectConstructorsFactory.Create() => new Func<Logical.INode, object>[0];
        }
    }
}
