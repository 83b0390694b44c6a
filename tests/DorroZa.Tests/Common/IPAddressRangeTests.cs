/*
 * Checks that IPAddressRange enumerates every address between its ends in ascending order, with no
 * repeats, and reports a matching Length. It also checks a subnet's host range, built from a
 * CidrAddress's network and broadcast addresses.
 */
using System.Linq;
using System.Net;
using DorroZa.Common;
using Xunit;

namespace DorroZa.Tests.Common
{
    public class IPAddressRangeTests
    {
        [Theory]
        [InlineData("192.168.1.250", "192.168.2.3", 10u, "192.168.1.250", "192.168.2.3")]
        [InlineData("10.0.0.7", "10.0.0.7", 1u, "10.0.0.7", "10.0.0.7")]
        [InlineData("10.0.0.9", "10.0.0.5", 5u, "10.0.0.5", "10.0.0.9")]
        public void EnumeratesEveryAddressFromStartToEnd(string start, string end, uint length, string first, string last)
        {
            var range = new IPAddressRange(IPAddress.Parse(start), IPAddress.Parse(end));
            var addresses = range.ToList();

            Assert.Equal(length, range.Length);
            Assert.Equal((int)length, addresses.Count);
            Assert.Equal(IPAddress.Parse(first), addresses.First());
            Assert.Equal(IPAddress.Parse(last), addresses.Last());
            Assert.Equal(addresses.Count, addresses.Distinct().Count());
        }

        [Fact]
        public void HostRangeOfASubnetLeavesOutNetworkAndBroadcast()
        {
            // As the network builder picks free device addresses on the adapter's subnet.
            var cidr = new CidrAddress("192.168.2.100/29");
            // For /29 the block holding .100 runs from .96 to .103, so stepping in one address
            // from each end leaves the six hosts .97 to .102.
            var range = new IPAddressRange(cidr.NetworkAddress.IpAddress.Increment(), cidr.BroadcastAddress.Decrement());

            Assert.Equal(new[] { "192.168.2.97", "192.168.2.98", "192.168.2.99", "192.168.2.100", "192.168.2.101", "192.168.2.102" },
                range.Select(a => a.ToString()));
        }
    }
}
