/*
 * Exercises device search and filtering against a small project built by AppKit.
 * DeviceSearchEngine.Find is checked for word-by-word matching, the three match modes, case
 * sensitivity, and the position of a hit inside a property. FilteringModeService is checked for
 * raising its change event, switching to highlighting, and tagging every node the expression
 * rejects with the filter tag. It must also remove those tags when the expression is cleared. Each
 * test disposes its own AppKit, so no nodes carry over between tests.
 */
using System.Linq;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Filtering;
using DorroZa.ApplicationServices.Tagging;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using Xunit;

namespace DorroZa.Tests.ApplicationServices
{
    public class SearchAndFilterTests
    {
        /// <summary>
        /// Devices: 10.0.0.1 "core-sw" (V-112) and 10.0.0.12 "Edge" (RFI-10P). Every word of the term
        /// must match some property; the result lists the hostnames found.
        /// </summary>
        [Theory]
        [InlineData("core", false, MatchMode.Substring, "core-sw")]
        [InlineData("10.0.0.1", false, MatchMode.Substring, "core-sw,Edge")]
        [InlineData("10.0.0.1", false, MatchMode.Whole, "core-sw")]
        [InlineData("sw", false, MatchMode.Prefix, "")]
        [InlineData("ed", false, MatchMode.Prefix, "Edge")]
        [InlineData("edge", true, MatchMode.Substring, "")]
        [InlineData("edge rfi", false, MatchMode.Substring, "Edge")]
        [InlineData("edge v-112", false, MatchMode.Substring, "")]
        public void FindsDevicesWhoseEveryWordMatches(string term, bool caseSensitive, MatchMode mode, string expected)
        {
            using (var kit = new AppKit())
            {
                kit.AddDevice("10.0.0.1", "core-sw");
                kit.AddDevice("10.0.0.12", "Edge", "RFI-10P");

                var found = new DeviceSearchEngine().Find(kit.Project, term, caseSensitive, mode);

                // The joined string compares order too, so results must come back in the order the
                // devices were added.
                Assert.Equal(expected, string.Join(",", found.Select(m => m.Device.Hostname)));
            }
        }

        [Fact]
        public void MatchReportsWhereTheWordWasFound()
        {
            using (var kit = new AppKit())
            {
                kit.AddDevice("10.0.0.1", "core-sw");

                IDeviceSearchEngine engine = new DeviceSearchEngine();
                // Only project and term are passed, so the defaults apply; uppercase "SW" still
                // matches the lowercase hostname.
                var match = Assert.Single(engine.Find(kit.Project, "SW"));

                var hostname = Assert.Single(match.Matches);
                Assert.Equal(DeviceMatch.Property.Hostname, hostname.Property);
                // In "core-sw" the characters c,o,r,e,- take indexes 0 to 4, so "sw" starts at 5
                // and spans 2 characters.
                Assert.Equal(5, hostname.StartIndex);
                Assert.Equal(2, hostname.Length);
            }
        }

        [Fact]
        public void FilterTagsExcludedNodesAndClearingUntagsThem()
        {
            using (var kit = new AppKit())
            {
                var pc = kit.AddPc();
                var kept = kit.AddDevice("10.0.0.1", "kept");
                var dropped = kit.AddDevice("10.0.0.2", "dropped");
                // The service reaches the nodes through the open project in GlobalState, not
                // through a project passed to it directly.
                var filtering = new FilteringModeService(new GlobalState { CurrentlyOpenProject = kit.Project });
                IFilterExpression notified = null;
                filtering.CurrentFilterExpressionChanged += e => notified = e;

                var expression = new FilterExpression(n => n is IDeviceNode d && d.Hostname == "kept");
                // Assigning the property is what runs the expression over the nodes and raises the
                // event captured above.
                filtering.CurrentFilterExpression = expression;

                Assert.Same(expression, notified);
                Assert.Equal(FilteringMode.TypeEnum.Highlighting, filtering.CurrentMode.Type);
                Assert.False(kept.GetAttachedObject<ITagHolder>().HasTag(CommonTags.Filter));
                Assert.True(dropped.GetAttachedObject<ITagHolder>().HasTag(CommonTags.Filter));
                // The PC fails the predicate as well, so every node is tested, not only devices.
                Assert.True(pc.GetAttachedObject<ITagHolder>().HasTag(CommonTags.Filter));

                filtering.CurrentFilterExpression = null;
                // Setting null must untag every node in the network, including the ones tagged a
                // moment before.
                Assert.DoesNotContain(kit.Network.Nodes, n => n.GetAttachedObject<ITagHolder>().HasTag(CommonTags.Filter));
            }
        }
    }
}
