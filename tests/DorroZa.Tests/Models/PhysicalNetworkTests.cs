/*
 * Checks the physical network's bookkeeping. It covers merging a scanned device into an existing
 * node and flagging shared IP addresses. It also covers bundling port links between the same two
 * devices into one aggregate, and cleaning up links when a device is removed or replaced. Each
 * test builds a fresh ModelKit, so no state carries over between tests.
 */
using System.Linq;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using Xunit;

namespace DorroZa.Tests.Models
{
    public class PhysicalNetworkTests
    {
        /// <summary>
        /// Each row adds two devices and gives the node count expected after the second
        /// AddOrUpdateNode. In the third row, for example, different addresses with equal chassis
        /// ids still merge, so the count is 1.
        /// </summary>
        [Theory]
        // Same address and no chassis ids: the scan result is merged into the node already there.
        [InlineData("10.0.0.5", null, "10.0.0.5", null, false, 1)]
        // Both have chassis ids: they decide, even against a shared address.
        [InlineData("10.0.0.5", "00:11:22:33:44:01", "10.0.0.5", "00:11:22:33:44:02", false, 2)]
        [InlineData("10.0.0.5", "00:11:22:33:44:01", "10.0.0.6", "00:11:22:33:44:01", false, 1)]
        // Manually added devices match by address only.
        [InlineData("10.0.0.5", "00:11:22:33:44:01", "10.0.0.6", "00:11:22:33:44:01", true, 2)]
        public void AddOrUpdateNodeMergesMatchingDevices(string ipA, string chassisA, string ipB, string chassisB, bool manual, int expectedNodes)
        {
            var kit = new ModelKit();
            var first = kit.VendorDevice(ipA, chassisA);
            var second = kit.VendorDevice(ipB, chassisB);
            // Both devices share the manual flag, so a row tests either two scanned devices or two
            // manual ones.
            first.IsManuallyAdded = second.IsManuallyAdded = manual;
            // A distinct hostname on the second device shows whether a merge copied its data into
            // the first.
            second.Hostname = "scanned";

            // The network is empty at this point, so the first add always creates a node.
            Assert.True(kit.Network.AddOrUpdateNode(first).NewNodeWasAdded);
            var result = kit.Network.AddOrUpdateNode(second);

            Assert.Equal(expectedNodes, kit.Network.NodeCount);
            Assert.Equal(expectedNodes == 2, result.NewNodeWasAdded);
            if (expectedNodes == 1)
            {
                Assert.Same(first, result.ResultingNode);
                Assert.Equal("scanned", first.Hostname);
                Assert.Equal(ipB, first.IPAddress.ToString());
            }
        }

        [Fact]
        public void SharedAddressIsFlaggedUntilOneDeviceLeaves()
        {
            var kit = new ModelKit();
            // Different chassis ids keep the two devices as separate nodes, so the shared address
            // is flagged on each.
            var a = kit.Add(kit.VendorDevice("10.0.0.5", "00:11:22:33:44:01"));
            var b = kit.Add(kit.VendorDevice("10.0.0.5", "00:11:22:33:44:02"));
            Assert.True(a.IpConflict && b.IpConflict);

            // Changing an address re-evaluates conflicts at once, for both nodes.
            b.IPAddress = System.Net.IPAddress.Parse("10.0.0.6");
            Assert.False(a.IpConflict || b.IpConflict);

            // The conflict is restored before removal so that the removal itself has to clear the
            // flag on a.
            b.IPAddress = System.Net.IPAddress.Parse("10.0.0.5");
            kit.Network.RemoveNode(b);
            Assert.False(a.IpConflict);
        }

        [Fact]
        public void DeviceThatReplacedAnotherKeepsAddressConflictsUpToDate()
        {
            var kit = new ModelKit();
            // The unknown device has no chassis id, so the vendor device below can match it by
            // address.
            kit.Add(kit.UnknownDevice("10.0.0.5"));
            var other = kit.Add(kit.VendorDevice("10.0.0.6", "00:11:22:33:44:02"));
            // A scan finds a vendor device at the unknown device's address, so it takes that node's place.
            var replacing = (IDeviceNode)kit.Network.AddOrUpdateNode(kit.VendorDevice("10.0.0.5")).ResultingNode;
            Assert.IsAssignableFrom<IVendorDeviceNode>(replacing);

            // Moving the replacing node onto other's address must flag both nodes, so the
            // replacement has to take part in conflict tracking like a node added directly.
            replacing.IPAddress = System.Net.IPAddress.Parse("10.0.0.6");

            Assert.True(other.IpConflict && replacing.IpConflict);
        }

        [Fact]
        public void PortLinksBetweenTwoDevicesShareOneAggregate()
        {
            var kit = new ModelKit();
            var a = kit.Add(kit.VendorDevice("10.0.0.1"));
            var b = kit.Add(kit.VendorDevice("10.0.0.2"));

            // Both links run between a and b, so the network bundles them into a single aggregate
            // connection.
            var first = kit.Link(a, 1, b, 1);
            // The link is given in b-to-a order and down. The checks below show it is stored with
            // a as its source, the same direction as the aggregate.
            var second = kit.Link(b, 2, a, 2, up: false);
            // Set again with the ports swapped: the existing link is found and only its state changes.
            Assert.Same(second, kit.Link(a, 2, b, 2, up: true));

            // The aggregate lists its members in creation order. It reports up now that the
            // repeated Link has set the second member up as well.
            var aggregate = Assert.Single(kit.Network.Connections.OfType<IAggregatePortConnection>());
            Assert.Equal(new[] { first, second }, aggregate.PortConnections);
            Assert.True(aggregate.Up);
            Assert.Same(a, aggregate.Source);
            Assert.Same(a.Ports[1], second.SourcePort);
            Assert.Same(second, b.Ports[1].PortConnection);

            // The first link stays copper while both ends of the second become fiber, so the
            // aggregate reports Mixed.
            b.Ports[1].PhysicalLayer = PhysicalLayer.EthernetFiber;
            a.Ports[1].PhysicalLayer = PhysicalLayer.EthernetFiber;
            Assert.Equal(PhysicalLayer.Mixed, aggregate.PhysicalLayer);

            // Removing one member frees that link's ports but keeps the aggregate, because another
            // member remains.
            kit.Network.RemovePortConnection(a.Ports[0], b.Ports[0]);
            Assert.Null(a.Ports[0].PortConnection);
            Assert.Single(kit.Network.Connections);

            // Ports may be given in either order. Removing the last member also removes the
            // aggregate.
            kit.Network.RemovePortConnection(b.Ports[1], a.Ports[1]);
            Assert.Empty(kit.Network.Connections);
            Assert.Null(b.Ports[1].PortConnection);
        }

        [Fact]
        public void RemovingADeviceDropsItsLinksAndFreesThePorts()
        {
            var kit = new ModelKit();
            // Both the PC link and the a–b link touch a, so removing a must drop every connection
            // in the network.
            var pc = kit.AddPc();
            var a = kit.Add(kit.VendorDevice("10.0.0.1"));
            var b = kit.Add(kit.VendorDevice("10.0.0.2"));
            kit.LinkPc(pc, a, 1);
            kit.Link(a, 2, b, 1);
            // The flag is cleared so that the final check proves RemoveNode itself marks the
            // project dirty.
            kit.Project.IsDirty = false;

            kit.Network.RemoveNode(a);

            Assert.Equal(2, kit.Network.NodeCount);
            Assert.DoesNotContain(a, kit.Network.Nodes);
            Assert.Empty(kit.Network.Connections);
            Assert.Null(b.Ports[0].PortConnection);
            Assert.Empty(pc.Connections);
            Assert.True(kit.Project.IsDirty);
        }

        [Fact]
        public void IdentifiedDeviceReplacesUnknownOneAndKeepsItsLinks()
        {
            var kit = new ModelKit();
            var unknown = kit.Add(kit.UnknownDevice("10.0.0.7"));
            var neighbour = kit.Add(kit.VendorDevice("10.0.0.8"));
            // Port 1 of unknown is linked to port 3 of neighbour, which is neighbour.Ports[2]
            // below.
            kit.Link(unknown, 1, neighbour, 3);
            // The logical view exists before the replacement, so it must follow the change rather
            // than being built from the result.
            var view = kit.Project.CreateLogicalNetwork("main");
            var replaced = 0;
            // Counts ConnectionReplaced events; the single port link should be replaced exactly
            // once.
            kit.Network.ConnectionReplaced += (n, o, c) => replaced++;

            var identified = kit.VendorDevice("10.0.0.7");
            // The two devices share an address and neither has a chassis id, so the identified
            // device replaces the unknown node. It is not counted as a new node and takes over the
            // old Id, and the old object's ports now point at the new device.
            var result = kit.Network.AddOrUpdateNode(identified);

            Assert.Same(identified, result.ResultingNode);
            Assert.False(result.NewNodeWasAdded);
            Assert.Equal(unknown.Id, identified.Id);
            Assert.DoesNotContain(unknown, kit.Network.Nodes);
            var aggregate = Assert.Single(identified.Connections.OfType<IAggregatePortConnection>());
            Assert.Same(neighbour, aggregate.Target);
            Assert.Same(identified, unknown.Ports[0].Device);
            // The neighbour's port now holds the new port connection, the same object that is
            // inside the new aggregate.
            Assert.Same(aggregate.PortConnections.Single(), neighbour.Ports[2].PortConnection);
            Assert.Equal(1, replaced);
            // The logical view keeps its node and link, now backed by the new models.
            var logicalNodes = view.RootLayer.Nodes.OfType<DorroZa.Models.LogicalNetwork.IDeviceNode>().Select(n => n.Model);
            Assert.Contains(identified, logicalNodes);
            Assert.Same(aggregate, view.RootLayer.Connections.Single().Models.Single());
        }
    }
}
