/*
 * Checks the spanning-tree reader and writer against scripted CLI exchanges. The status reader
 * visits the spanning-tree context twice, once for bridge settings and once for the per-port
 * table, and then gathers port details for the list of available ports. A device that announces
 * activation on entry counts as spanning tree being off and is backed out with abort. The writer
 * sets the bridge priority, enters each port to set enable and admin-edge, and saves; a disabled
 * configuration only removes spanning tree.
 */
using System.Linq;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Common;
using Xunit;

namespace DorroZa.Tests.Cli
{
    public class StpTests
    {
        /// <summary>
        /// Keys built here must equal the names parsed from the 'Eth N' cells of the table, because
        /// the results are compared against them.
        /// </summary>
        private static SingleTaldeVikPortName Eth(uint number) => new SingleTaldeVik4xPortName(PortType.Ethernet, number);

        [Fact]
        public void GetStpStatus_ParsesBridgeAndPortSettingsAndThePorts()
        {
            // Enabled is true because no activation notice appears, and 'Priority : 4096' gives
            // the bridge priority. Each table row maps yes/no to Enabled and Admin edge in column
            // order, so Eth 1 reads enabled and not edge, and Eth 3 the reverse.
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .Expect("config", "/config")
                .Expect("spanning-tree", "/config/spanning-tree")
                .Expect("show", "/config/spanning-tree", "Priority    : 4096", "Max age     : 20")
                .Expect("abort", "/config")
                .Expect("spanning-tree", "/config/spanning-tree")
                .Expect("show stp-port all", "/config/spanning-tree", "Port   Enabled  Admin edge", "Eth 1  yes      no", "Eth 3  no       yes")
                .ExpectSilent("abort => /config", "abort => /")
                .ExpectPortDetails();

            var status = session.Run(() => new GetStpStatus());

            Assert.True(status.Configuration.Enabled);
            Assert.Equal(4096, status.Configuration.BridgePriority);
            var ports = status.Configuration.Ports.ToList();
            Assert.Equal(new[] { Eth(1), Eth(3) }, ports.Select(p => p.PortName));
            Assert.Equal(new[] { true, false }, ports.Select(p => p.Enabled));
            Assert.Equal(new[] { false, true }, ports.Select(p => p.AdminEdge));

            // Available ports come from the details scripted by ExpectPortDetails, not from the
            // spanning-tree table. That is why Eth 2 appears here although it is absent from the
            // STP ports.
            var available = status.AvailablePorts.ToDictionary(p => p.Name);
            Assert.Equal(3, available.Count);
            Assert.True(available[Eth(1)].LinkUp && available[Eth(1)].IsEnabled && available[Eth(1)].IsLinkDownAlarmEnabled);
            Assert.False(available[Eth(2)].LinkUp || available[Eth(2)].IsLinkDownAlarmEnabled);
            Assert.False(available[Eth(3)].IsEnabled);
            Assert.True(available[Eth(1)].Rstp.IsEnabled && available[Eth(2)].Rstp.IsAdminEdge);
            Assert.True(available[Eth(1)].Frnt.IsMPort && available[Eth(2)].Frnt.IsNPort);
            session.AssertAllSent();
        }

        [Fact]
        public void GetStpConfiguration_SpanningTreeOff_IsNull()
        {
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .Expect("config", "/config")
                .Expect("spanning-tree", "/config/spanning-tree", "Activating spanning-tree with default settings, type 'abort' to cancel.")
                .ExpectSilent("abort => /config", "abort => /");

            Assert.Null(session.Run(() => new GetStpConfiguration()));
            session.AssertAllSent();
        }

        [Fact]
        public void SetStpConfiguration_WritesBridgeThenEachPortAndSaves()
        {
            // False flags are written as 'no' forms. Each port's 'end' returns to the
            // spanning-tree context, so ports are set one after another before the two final ends
            // and the save.
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .ExpectSilent(
                    "config spanning-tree => /config/spanning-tree",
                    "priority 4096 => /config/spanning-tree",
                    "stp-port eth 1 => /config/spanning-tree/stp-port-eth1",
                    "enable => /config/spanning-tree/stp-port-eth1",
                    "admin-edge => /config/spanning-tree/stp-port-eth1",
                    "end => /config/spanning-tree",
                    "stp-port eth 2 => /config/spanning-tree/stp-port-eth2",
                    "no enable => /config/spanning-tree/stp-port-eth2",
                    "no admin-edge => /config/spanning-tree/stp-port-eth2",
                    "end => /config/spanning-tree",
                    "end => /config",
                    "end => /",
                    "copy running start => /");

            session.Run(() => new SetStpConfiguration(new StpConfiguration
            {
                Enabled = true,
                BridgePriority = 4096,
                Ports = new[] { new StpPortConfiguration(Eth(1), true, true), new StpPortConfiguration(Eth(2), false, false) }
            }));
            session.AssertAllSent();
        }

        [Fact]
        public void SetStpConfiguration_Disabled_RemovesSpanningTree()
        {
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .ExpectSilent("config => /config", "no spanning-tree => /config", "end => /", "copy running start => /");

            // Ports is left unset, and the script expects no port commands at all, only removal
            // and save.
            session.Run(() => new SetStpConfiguration(new StpConfiguration { Enabled = false }));
            session.AssertAllSent();
        }
    }
}
