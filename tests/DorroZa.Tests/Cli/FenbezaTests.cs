/*
 * Covers two Fenbeza commands that get and set MIB objects over a scripted session.
 * GetInterfaceIndexForAddress reads cfgNetIpAddr for index 0, 1 and so on until the value equals
 * the wanted CIDR address. It returns that index, or -1 once an entry comes back empty.
 * SetIpAddress writes the protocol and address for one index and then sends apply.
 */
using DorroZa.Cli.Fenbeza.Commands;
using DorroZa.Common;
using Xunit;

namespace DorroZa.Tests.Cli
{
    /// <summary>Basic setup of a Fenbeza device: find the interface by its address, then change it.</summary>
    public class FenbezaTests
    {
        [Fact]
        public void GetInterfaceIndexForAddress_WalksEntriesUntilTheAddressMatches()
        {
            var session = new ScriptedCliSession().FenbezaLogin("1.2")
                .Expect("get VELNOTIX-SW6-MIB::cfgNetIpAddr.0", "/", "127.0.0.9/8")
                .Expect("get VELNOTIX-SW6-MIB::cfgNetIpAddr.1", "/", "127.0.0.1/8");

            // Index 0 holds a different address and index 1 matches, so the result is 1 and no
            // further index is read.
            Assert.Equal(1, session.Run(() => new GetInterfaceIndexForAddress(new CidrAddress("127.0.0.1/8"))));
            session.AssertAllSent();
        }

        [Fact]
        public void GetInterfaceIndexForAddress_NoMatch_IsMinusOne()
        {
            var session = new ScriptedCliSession().FenbezaLogin("1.2")
                .Expect("get VELNOTIX-SW6-MIB::cfgNetIpAddr.0", "/", "127.0.0.9/8")
                .Expect("get VELNOTIX-SW6-MIB::cfgNetIpAddr.1", "/");

            // Empty output for index 1 ends the walk, giving -1.
            Assert.Equal(-1, session.Run(() => new GetInterfaceIndexForAddress(new CidrAddress("127.0.0.1/8"))));
            session.AssertAllSent();
        }

        [Fact]
        public void SetIpAddress_SetsStaticAddressAndAppliesWithoutWaiting()
        {
            var session = new ScriptedCliSession().FenbezaLogin("1.2")
                .ExpectSilent("set VELNOTIX-SW6-MIB::cfgNetIpProto.1 0 => /", "set VELNOTIX-SW6-MIB::cfgNetIpAddr.1 127.0.0.2/8 => /")
                .Expect("apply", null);

            session.Run(() => new SetIpAddress(1, new CidrAddress("127.0.0.2/8"), true));
            session.AssertAllSent();
        }
    }
}
