/*
 * Builds a real project in a fresh temp folder through the model's physical and logical network
 * factories, and lets tests add PCs and vendor devices and wire their ports together. Every node
 * built here gets a TagHolder from Attached. Dispose deletes the whole folder, so any service
 * writing into the project has to be disposed first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using DorroZa.ApplicationServices.Tagging;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using Logical = DorroZa.Models.LogicalNetwork;

namespace DorroZa.Tests.ApplicationServices
{
    /// <summary>
    /// A project in a temp folder whose nodes carry a TagHolder, as the GUI's attached-object
    /// factory gives them, with vendor devices built through the model's own factories.
    /// </summary>
    internal sealed class AppKit : IDisposable
    {
        /// <summary>
        /// One instance serves both the physical and the logical node factories.
        /// </summary>
        private readonly Attached m_attached = new Attached();
        private readonly VendorBranding.IVendor m_vendor = new DorroZa.Vendor.Branding();

        public AppKit(AlarmMonitoringSettings alarms = null, SyslogSettings syslog = null)
        {
            // The Data subfolder exists before the project is built on this folder.
            Directory.CreateDirectory(Path.Combine(Folder, "Data"));
            var physicalFactory = new NetworkFactory(new PortConnectionFactory(), new AggregatePortConnectionFactory(), new GraphFactory(), new DorroZaConnectionFactory());
            var logicalFactory = new Logical.NetworkFactory(new Logical.LayerFactory(new Logical.DeviceNodeFactory(m_attached), new Logical.ConnectionFactory(), new Logical.LayerNodeFactory(m_attached)));
            // Null arguments fall back to default alarm and syslog settings; every other value is
            // the same for every kit.
            var settings = new ProjectSettingsFactory().Create("public", false, DateTime.Today, TimeSpan.FromDays(1), false,
                new FirmwareUpgradeSettings(1, TimeSpan.Zero), false, 60m, alarms ?? new AlarmMonitoringSettings(), false, syslog ?? new SyslogSettings());
            Project = new ProjectFactory(physicalFactory, logicalFactory).Create(Folder, settings);
        }

        /// <summary>
        /// A GUID without hyphens gives each kit its own folder, so tests can run side by side.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "dz-appsvc-" + Guid.NewGuid().ToString("N"));

        public IProject Project { get; }

        public INetwork Network => Project.PhysicalNetwork;

        public VendorBranding.IVendor Vendor => m_vendor;

        public IDorroZaNode AddPc()
        {
            // A PC node, added to the network and returned.
            var pc = new DorroZaNodeFactory(m_attached).Create(Network);
            Network.AddOrUpdateNode(pc);
            return pc;
        }

        /// <summary>
        /// A vendor device in the network with Ethernet ports 1..portCount; port n has interface
        /// index 4095 + n, as the simulator numbers them.
        /// </summary>
        public IVendorDeviceNode AddDevice(string ip, string hostname = null, string model = "V-112", int portCount = 4)
        {
            var factory = new VendorPortFactory();
            // Each port's LldpPortId is a new GUID, so ids never repeat across devices or kits.
            var ports = Enumerable.Range(1, portCount).Select(n => factory.Create(
                new SingleGenericPortName(PortType.Ethernet, n.ToString()), PortType.Ethernet,
                new LldpPortId(LldpPortIdType.LocallyAssigned, Guid.NewGuid().ToString()), false, n, PhysicalLayer.EthernetCopper, 4095 + n));
            // Built from the ports first; address, hostname and model are set afterwards, then the
            // node is added to the network.
            var device = new VendorDeviceNodeFactory(new GuidProvider(), m_attached, m_vendor).Create(Network, ports.ToList());
            device.IPAddress = IPAddress.Parse(ip);
            device.Hostname = hostname;
            device.Model = model;
            Network.AddOrUpdateNode(device);
            return device;
        }

        /// <summary>
        /// Port numbers are 1-based: Link(a, 2, b, 1) joins a.Ports[1] to b.Ports[0].
        /// </summary>
        public void Link(IDeviceNode left, int a, IDeviceNode right, int b)
        {
            Network.SetPortConnection(true, left.Ports[a - 1], right.Ports[b - 1]);
        }

        public void LinkPc(IDorroZaNode pc, IDeviceNode device, int port)
        {
            // Also 1-based on the device side; the PC takes no port number.
            Network.AddConnection(new DorroZaConnectionFactory().Create(pc, device, device.Ports[port - 1]));
        }

        public void Dispose()
        {
            // Deletes the folder and everything under it.
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Gives every node a TagHolder, the way the GUI registers its attached objects.
        /// </summary>
        private class Attached : IAttachedObjectConstructorsFactory, Logical.IAttachedObjectConstructorsFactory
        {
            IEnumerable<Func<INetworkNode, object>> IAttachedObjectConstructorsFactory.Create() => new Func<INetworkNode, object>[] { node => new TagHolder(node) };

            IEnumerable<Func<Logical.INode, object>> Logical.IAttachedObjectConstructorsFactory.Create() => new Func<Logical.INode, object>[] { node => new TagHolder(node) };
        }
    }
}
