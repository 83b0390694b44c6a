/*
 * Tests reading and writing the FRNT ring setup through scripted TaldeVik sessions. GetFrntStatus
 * reads the port list first. It then reads the mode and ring ports from show in the frnt context,
 * and the coupling uplinks from show coupling, leaving config with two aborts after each read.
 * SetFrntConfiguration turns spanning tree off on the coupling port before it enters config frnt
 * and writes the mode, ring ports and coupling list. A null configuration removes FRNT altogether.
 */
using System.Collections.Generic;
using System.Linq;
using DorroZa.Cli.Commands.Exceptions;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Common;
using Xunit;

namespace DorroZa.Tests.Cli
{
    public class FrntTests
    {
        /// <summary>
        /// Builds port names of the same type the parser yields, so expected and parsed names
        /// compare equal.
        /// </summary>
        private static SingleTaldeVikPortName Eth(uint number) => new SingleTaldeVik4xPortName(PortType.Ethernet, number);

        [Fact]
        public void GetFrntStatus_ParsesModeRingPortsAndCoupling()
        {
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .ExpectPortDetails()
                .Expect("config", "/config")
                .Expect("frnt", "/config/frnt-1")
                .Expect("show", "/config/frnt-1", "Mode       : Focal point", "Ring ports : Eth 1-2")
                .ExpectSilent("abort => /config", "abort => /", "config frnt => /config/frnt-1")
                .Expect("show coupling", "/config/frnt-1", "Port      Priority", "Eth 3     128")
                .ExpectSilent("abort => /config", "abort => /");

            var status = session.Run(() => new GetFrntStatus());

            Assert.Equal(FrntMode.FocalPoint, status.Configuration.Mode);
            Assert.Equal(Eth(1), status.Configuration.PortMName);
            Assert.Equal(Eth(2), status.Configuration.PortNName);
            var uplink = Assert.Single(status.Configuration.Coupling.Uplinks);
            Assert.Equal(Eth(3), uplink.PortName);
            Assert.Equal(128, uplink.Priority);
            Assert.Equal(3, status.AvailablePorts.Count());
            session.AssertAllSent();
        }

        [Fact]
        public void GetFrntConfiguration_UnknownMode_FailsAndReturnsToRoot()
        {
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .Expect("config", "/config")
                .Expect("frnt", "/config/frnt-1")
                .Expect("show", "/config/frnt-1", "Mode       : Sub-ring", "Ring ports : Eth 1-2")
                .ExpectSilent("abort => /config", "abort => /");

            // GetFrntConfiguration is given the port set rather than reading port details itself.
            var allPorts = new HashSet<SingleTaldeVikPortName> { Eth(1), Eth(2) };
            Assert.Throws<CommandErrorException>(() => session.Run(() => new GetFrntConfiguration(allPorts)));
            // The check on the current context confirms the failure still left the session at
            // root.
            Assert.Equal("/", session.CurrentContext.Path);
            session.AssertAllSent();
        }

        [Fact]
        public void SetFrntConfiguration_TurnsRstpOffOnCouplingPortThenWritesRing()
        {
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .Expect("config", "/config")
                .Expect("spanning-tree", "/config/spanning-tree")
                .Expect("show", "/config/spanning-tree", "Priority : 32768")
                .Expect("abort", "/config")
                .Expect("spanning-tree", "/config/spanning-tree")
                .Expect("show stp-port all", "/config/spanning-tree", "Eth 1  yes  no", "Eth 3  yes  no")
                .ExpectSilent(
                    "abort => /config",
                    "abort => /",
                    "config spanning-tree => /config/spanning-tree",
                    "stp-port eth 3 => /config/spanning-tree/stp-port-eth3",
                    "no enable => /config/spanning-tree/stp-port-eth3",
                    "end => /config/spanning-tree",
                    "leave => /")
                .Expect("config frnt", "/config/frnt-1", "Activating FRNT with default settings, type 'abort' to cancel.")
                .ExpectSilent(
                    "mode focal-point => /config/frnt-1",
                    "ring-ports ETH 1,ETH 2 => /config/frnt-1",
                    "no coupling => /config/frnt-1",
                    "coupling ETH 3 priority 128 => /config/frnt-1")
                .Expect("leave", null);

            var coupling = new Coupling();
            coupling.Uplinks.Add(new Uplink { PortName = Eth(3), Priority = 128 });
            session.Run(() => new SetFrntConfiguration(new FrntConfiguration
            {
                Mode = FrntMode.FocalPoint,
                PortMName = Eth(1),
                PortNName = Eth(2),
                Coupling = coupling
            }));
            session.AssertAllSent();
        }

        [Fact]
        public void SetFrntConfiguration_Null_RemovesFrnt()
        {
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .ExpectSilent("config => /config", "no frnt => /config")
                .Expect("leave", null);

            // A null configuration sends no frnt from config and then leaves.
            session.Run(() => new SetFrntConfiguration(null));
            session.AssertAllSent();
        }
    }
}
