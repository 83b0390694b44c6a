/*
 * Exercises the logical view that sits over the physical network. The root layer can collapse
 * nodes into a child layer and expand them back, and it follows physical links and devices as they
 * are added and removed. ModelKit builds each project and its devices. NodeOf maps a physical
 * model to its logical node within one layer.
 */
using System.Linq;
using DorroZa.Models.LogicalNetwork;
using Xunit;

namespace DorroZa.Tests.Models
{
    public class LogicalNetworkTests
    {
        /// <summary>
        /// Finds the logical device node that wraps a given physical node. Single throws if the
        /// layer holds no such node or more than one, so each call also checks that the model
        /// appears exactly once in that layer.
        /// </summary>
        private static INode NodeOf(IAbstractLayer layer, DorroZa.Models.PhysicalNetwork.INetworkNode model)
        {
            return layer.Nodes.OfType<IDeviceNode>().Single(n => n.Model == model);
        }

        [Fact]
        public void LayerBundlesLinksLeavingItAndFollowsThePhysicalNetwork()
        {
            var kit = new ModelKit();
            var a = kit.Add(kit.VendorDevice("10.0.0.1"));
            var b = kit.Add(kit.VendorDevice("10.0.0.2"));
            var c = kit.Add(kit.VendorDevice("10.0.0.3"));
            kit.Link(a, 1, b, 1);
            kit.Link(b, 2, c, 1);
            var root = kit.Project.CreateLogicalNetwork("main").RootLayer;
            Assert.Equal(3, root.Nodes.Count());
            Assert.Equal(2, root.Connections.Count());

            // After a and b are reduced, the a–b link lives inside the layer. The b–c link becomes
            // one outward connection from the new layer node to c, so the root now holds 2 nodes
            // and 1 connection.
            var layer = root.ReduceToLayer(new[] { NodeOf(root, a), NodeOf(root, b) });

            Assert.Equal(2, root.Nodes.Count());
            var outward = Assert.Single(root.Connections);
            // Whichever end of the outward link is not c must be the layer node, so the check
            // holds whichever direction the link was stored in.
            Assert.Same(layer.LayerNode, outward.Source == NodeOf(root, c) ? outward.Target : outward.Source);
            Assert.Single(layer.Connections);
            // a is no longer a direct root node, yet Contains still finds it inside the child
            // layer.
            Assert.True(root.Contains(a));

            // A new physical link from inside the layer to c joins the existing logical link.
            kit.Link(a, 2, c, 2);
            Assert.Single(root.Connections);
            // The single outward logical link now carries two physical models, b–c and a–c.
            Assert.Equal(2, outward.Models.Count());

            // Expanding puts a, b and c back at the root. The bundled link splits into its device
            // pairs, giving a–b, b–c and a–c.
            root.ExpandLayerToNodes(layer);
            Assert.Equal(3, root.Nodes.Count());
            Assert.Equal(3, root.Connections.Count());

            // Removing c from the physical network drops its logical node and both links to it,
            // leaving only a–b.
            kit.Network.RemoveNode(c);
            Assert.Equal(2, root.Nodes.Count());
            Assert.DoesNotContain(root.Nodes.OfType<IDeviceNode>(), n => n.Model == c);
            Assert.Single(root.Connections);
        }

        [Fact]
        public void InvalidRequestsLeaveTheViewsUnchanged()
        {
            var kit = new ModelKit();
            var a = kit.Add(kit.VendorDevice("10.0.0.1"));
            var b = kit.Add(kit.VendorDevice("10.0.0.2"));
            var root = kit.Project.CreateLogicalNetwork("main").RootLayer;
            var layer = root.ReduceToLayer(new[] { NodeOf(root, a) });

            // The request mixes a root node with a node of the child layer, so it is refused and
            // the root keeps its layer node plus b.
            Assert.Throws<System.ArgumentException>(() => root.ReduceToLayer(new[] { NodeOf(root, b), NodeOf(layer, a) }));
            Assert.Equal(2, root.Nodes.Count());
            // Creating a second logical network under an existing name is refused.
            Assert.Throws<System.ArgumentException>(() => kit.Project.CreateLogicalNetwork("main"));
        }
    }
}
