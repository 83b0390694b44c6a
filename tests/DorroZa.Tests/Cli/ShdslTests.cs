/*
 * Drives the SHDSL status reader and writer through a scripted CLI session and checks both the
 * parsed model and the exact command sequence. Each script step pairs a command with the prompt
 * path it leads to and any lines it prints, so the order of steps is itself under test.
 * AssertAllSent fails if any step was left unused. The reader is expected to list ports, read
 * settings inside each DSL port and list ports again for link state; the writer sets every port
 * and then saves.
 */
using System.Collections.Generic;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Cli.TaldeVik.Commands.Dto.Shdsl;
using DorroZa.Common;
using Xunit;

namespace DorroZa.Tests.Cli
{
    public class ShdslTests
    {
        /// <summary>
        /// Keys built here must compare equal to the port names parsed from the listing, because
        /// the assertions index the result dictionaries with them.
        /// </summary>
        private static SingleTaldeVikPortName Dsl(uint number) => new SingleTaldeVik4xPortName(PortType.Dsl, number);

        /// <summary>
        /// Replayed for both port listings: a header, two DSL rows whose UP and DOWN become link
        /// states, and an Ethernet row that gets no per-port settings read in the script.
        /// </summary>
        private static readonly string[] s_ports = { "Port   Link  Type", "DSL 1  UP    SHDSL", "DSL 2  DOWN  SHDSL", "ETH 1  UP    10/100TX" };

        [Fact]
        public void GetShdslStatus_ReadsCapabilitiesPortSettingsAndLinks()
        {
            // PAF is read only inside DSL 1, and the session then aborts and re-enters that port
            // before reading its other settings. The CO port is also asked for speed and noise
            // margin while the CPE port is not. The G.HS threshold arrives as a labelled line
            // rather than a bare word.
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .Expect("config", "/config")
                .Expect("do show system", "/config", "Model          : DDW-142", "Article number : 3642-0240")
                .Expect("do show ports", "/config", s_ports)
                .Expect("port DSL 1", "/config/port-dsl1")
                .Expect("show paf", "/config/port-dsl1", "enabled")
                .ExpectSilent("abort => /config", "port DSL 1 => /config/port-dsl1")
                .Expect("show co", "/config/port-dsl1", "CO")
                .Expect("show speed", "/config/port-dsl1", "AUTO")
                .Expect("show noise-margin", "/config/port-dsl1", "reliable")
                .Expect("show ghs-threshold", "/config/port-dsl1", "G.HS Threshold: medium")
                .Expect("show low-jitter", "/config/port-dsl1", "disabled")
                .Expect("show emf", "/config/port-dsl1", "enabled")
                .Expect("show enable", "/config/port-dsl1", "enabled")
                .ExpectSilent("abort => /config", "port DSL 2 => /config/port-dsl2")
                .Expect("show co", "/config/port-dsl2", "CPE")
                .Expect("show ghs-threshold", "/config/port-dsl2", "G.HS Threshold: disabled")
                .Expect("show low-jitter", "/config/port-dsl2", "enabled")
                .Expect("show emf", "/config/port-dsl2", "disabled")
                .Expect("show enable", "/config/port-dsl2", "disabled")
                .ExpectSilent("abort => /config")
                .Expect("do show ports", "/config", s_ports)
                .ExpectSilent("abort => /");

            var status = session.Run(() => new GetShdslStatus());

            // From the system and PAF answers the reader must build a PAF-capable, turbo-capable
            // configuration, and a CO port whose speed is AUTO must read as a turbo auto link
            // rate.
            var configuration = Assert.IsType<PafCapableDeviceConfiguration>(status.Configuration);
            Assert.True(configuration.Paf);
            Assert.True(configuration.IsTurboCapable);
            var co = Assert.IsType<CoPortConfiguration>(configuration.PortConfigurations[Dsl(1)]);
            Assert.IsType<TurboAutoLinkRate>(co.LinkRate);
            Assert.Equal(NoiseMargin.Reliable, co.NoiseMargin);
            Assert.Equal(GhsThreshold.Medium, co.GhsThreshold);
            Assert.True(co.Emf && co.IsEnabled && !co.LowJitter);
            // A CPE port carries no link rate; 'disabled' on the threshold line maps to
            // GhsThreshold.Disabled and the enable answer 'disabled' to IsEnabled false.
            var cpe = Assert.IsType<CpePortConfiguration>(configuration.PortConfigurations[Dsl(2)]);
            Assert.Equal(GhsThreshold.Disabled, cpe.GhsThreshold);
            Assert.True(cpe.LowJitter && !cpe.Emf && !cpe.IsEnabled);
            Assert.True(status.PortStatuses[Dsl(1)].IsLinkUp);
            Assert.False(status.PortStatuses[Dsl(2)].IsLinkUp);
            session.AssertAllSent();
        }

        [Fact]
        public void SetShdslConfiguration_WritesEachPortAndPafOnFirstPortOnly()
        {
            // Speed 2048 kbit/s is written as 'speed 2048k', and 'paf' is sent only inside DSL 1.
            // False flags become 'no' forms, as in 'no emf' on DSL 1 and 'no low-jitter' and 'no
            // enable' on DSL 2. A Disabled threshold becomes 'no ghs-threshold', and the CPE port
            // gets no speed command. The run ends by leaving config mode and copying running to
            // startup.
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .ExpectSilent(
                    "config => /config",
                    "port DSL 1 => /config/port-dsl1",
                    "co => /config/port-dsl1",
                    "speed 2048k => /config/port-dsl1",
                    "paf => /config/port-dsl1",
                    "no emf => /config/port-dsl1",
                    "ghs-threshold high => /config/port-dsl1",
                    "low-jitter => /config/port-dsl1",
                    "enable => /config/port-dsl1",
                    "end => /config",
                    "port DSL 2 => /config/port-dsl2",
                    "no co => /config/port-dsl2",
                    "emf => /config/port-dsl2",
                    "no ghs-threshold => /config/port-dsl2",
                    "no low-jitter => /config/port-dsl2",
                    "no enable => /config/port-dsl2",
                    "end => /config",
                    "end => /",
                    "copy running start => /");

            session.Run(() => new SetShdslConfiguration(new PafCapableDeviceConfiguration
            {
                Paf = true,
                PortConfigurations = new Dictionary<SingleTaldeVikPortName, PortConfiguration>
                {
                    { Dsl(1), new CoPortConfiguration { LinkRate = new ManualLinkRate { KiloBitsPerSecond = 2048 }, NoiseMargin = NoiseMargin.HighSpeed, GhsThreshold = GhsThreshold.High, LowJitter = true, IsEnabled = true } },
                    { Dsl(2), new CpePortConfiguration { GhsThreshold = GhsThreshold.Disabled, Emf = true } }
                }
            }));
            session.AssertAllSent();
        }
    }
}
