/*
 * Checks that the VLAN reader joins three sources for each VLAN: the port details give the full
 * port list, the 'show vlans' table gives membership, and the interface and VLAN contexts give
 * addressing, management and authentication. Ports in neither the untagged nor the tagged list are
 * reported as unconfigured. The second case omits the blank line that otherwise closes a VLAN
 * block, so the last VLAN must still be emitted when the closing dashes line arrives.
 */
using System.Linq;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Cli.TaldeVik.Commands.Dto.Vlan;
using DorroZa.Common;
using Xunit;

namespace DorroZa.Tests.Cli
{
    public class VlanTests
    {
        private static SingleTaldeVikPortName Eth(uint number) => new SingleTaldeVik4xPortName(PortType.Ethernet, number);

        [Fact]
        public void GetVlanConfigurations_JoinsSummaryInterfaceAndDetailsPerVlan()
        {
            // A continuation line indented to the membership column adds 'T:Eth 3' to the VLAN on
            // the row above; the U: and T: prefixes separate untagged from tagged ports. The
            // interface context named by the VID is read next, and then the VLAN context.
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .ExpectPortDetails()
                .Expect("show vlans", "/",
                    "VID  Name             Oper  Untagged/Tagged",
                    "---- ---------------- ----  ---------------",
                    "   1 default          up    U:Eth 1",
                    new string(' ', 27) + "T:Eth 3",
                    "",
                    "-----------------------------------------")
                .Expect("config if vlan1", "/config/iface-vlan1")
                .Expect("show", "/config/iface-vlan1",
                    "Admin mode   : up",
                    "IPv4 Address : 127.0.0.1/8",
                    "Distance     : 1",
                    "Management   : ssh https snmp")
                .ExpectSilent("abort => /config", "abort => /", "config vlan 1 => /config/vlan-1")
                .Expect("show", "/config/vlan-1",
                    "IGMP             : enabled",
                    "Priority         : 3",
                    "802.1X Auth      : Disabled",
                    "Mac Auth         : 2",
                    "except port auth : Eth 2")
                .ExpectSilent("abort => /config", "abort => /");

            var device = session.Run(() => new GetVlanConfigurations());

            // Three ports from the details, minus Eth 1 untagged and Eth 3 tagged, leaves Eth 2
            // unconfigured.
            Assert.Equal(3, device.AllPorts.Count);
            var vlan = Assert.Single(device.Configurations);
            Assert.Equal(1u, vlan.Vid);
            Assert.Equal("default", vlan.Name);
            Assert.Equal(new[] { Eth(1) }, vlan.UntaggedPorts.Select(p => p.Name));
            Assert.Equal(new[] { Eth(3) }, vlan.TaggedPorts.Select(p => p.Name));
            Assert.Equal(new[] { Eth(2) }, vlan.UnconfiguredPorts.Select(p => p.Name));
            // 'Admin mode : up' gives IsEnabled, and the management list enables only the services
            // it names, so telnet and http stay off.
            var iface = Assert.IsType<TaldeVik4XInterface>(vlan.Interface);
            Assert.True(iface.IsEnabled);
            Assert.Equal(new CidrAddress("127.0.0.1/8"), iface.PrimaryAddress);
            Assert.True(iface.IsSshEnabled && iface.IsHttpsEnabled && iface.IsSnmpEnabled);
            Assert.False(iface.IsTelnetEnabled || iface.IsHttpEnabled);
            // 'Disabled' for 802.1X reads as no instance, 'Mac Auth : 2' as instance 2, and the
            // except line as the list of exclusion ports.
            Assert.True(vlan.IgmpSnoopingEnabled);
            Assert.Equal(3, vlan.Priority);
            Assert.Null(vlan.Dot8021xInstance);
            Assert.Equal(2u, vlan.MacAuthInstance);
            Assert.Equal(new[] { Eth(2) }, vlan.Dot8021xExclusionPorts.Select(p => p.Name));
            session.AssertAllSent();
        }

        [Fact]
        public void GetVlanConfigurations_LastVlanWithoutBlankLine_IsKept()
        {
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .ExpectPortDetails()
                .Expect("show vlans", "/",
                    "VID  Name             Oper  Untagged/Tagged",
                    "---- ---------------- ----  ---------------",
                    "   1 default          up    U:Eth 1",
                    new string(' ', 27) + "T:Eth 3",
                    "-----------------------------------------")
                .Expect("config if vlan1", "/config/iface-vlan1")
                .Expect("show", "/config/iface-vlan1",
                    "Admin mode   : up",
                    "IPv4 Address : 127.0.0.1/8",
                    "Distance     : 1",
                    "Management   : ssh https snmp")
                .ExpectSilent("abort => /config", "abort => /", "config vlan 1 => /config/vlan-1")
                .Expect("show", "/config/vlan-1",
                    "IGMP             : enabled",
                    "Priority         : 3",
                    "802.1X Auth      : Disabled",
                    "Mac Auth         : 2",
                    "except port auth : Eth 2")
                .ExpectSilent("abort => /config", "abort => /");

            // Only membership is checked again, because this case differs only in where the table
            // ends.
            var device = session.Run(() => new GetVlanConfigurations());

            var vlan = Assert.Single(device.Configurations);
            Assert.Equal(1u, vlan.Vid);
            Assert.Equal(new[] { Eth(1) }, vlan.UntaggedPorts.Select(p => p.Name));
            Assert.Equal(new[] { Eth(3) }, vlan.TaggedPorts.Select(p => p.Name));
            session.AssertAllSent();
        }
    }
}
