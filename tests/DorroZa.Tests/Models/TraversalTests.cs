using System.Linq;
using DorroZa.Models.PhysicalNetwork;
using Xunit;

namespace DorroZa.Tests.Models
{
    public class TraversalTests
    {
        /// <summary>
        /// PC - a - b - c, with a ring link a - c that is down: the walk follows the live links and
        /// gives the farthest device first, as a factory reset of many devices needs.
        /// </summary>
        [Fact]
        public void PostOrderFromThePcGivesFarthestDevicesFirst()
        {
            var kit = new ModelKit();
            var pc = kit.AddPc();
            var a = kit.Add(kit.VendorDevice("10.0.0.1"));
            var b = kit.Add(kit.VendorDevice("10.0.0.2"));
            var c = kit.Add(kit.VendorDevice("10.0.0.3"));
            var isolated = kit.Add(kit.VendorDevice("10.0.0.4"));
            kit.LinkPc(pc, a, 1);
            kit.Link(a, 2, b, 1);
            kit.Link(b, 2, c, 1);
            kit.Link(a, 3, c, 2, up: false);

            var order = new NetworkTraversalOperations().TraverseSpanningTreePostOrder(kit.Network, pc).ToList();

            Assert.Equal(new INetworkNode[] { c, b, a, pc }, order);
        }
    }
}
