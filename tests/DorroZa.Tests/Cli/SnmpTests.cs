/*
 * Runs the SNMP configuration reader and writer against scripted CLI exchanges and checks the
 * parsed model and the exact commands sent. The reader enters the snmp context, parses its show
 * output and backs out with two aborts. When the device announces that entering will activate
 * SNMP, the abort cancels that and the result is null. The writer sets each value and rewrites the
 * trap hosts, or removes SNMP when given null, and saves in both cases.
 */
using System.Net;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using Xunit;

namespace DorroZa.Tests.Cli
{
    public class SnmpTests
    {
        [Fact]
        public void GetSnmpConfiguration_ParsesCommunitiesAndTrapHosts()
        {
            // An empty value after the colon must read as null. Trap host lines fill the three
            // slots in order, so two lines leave the third null. The user line is present but
            // nothing is asserted about it.
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .Expect("config", "/config")
                .Expect("snmp", "/config/snmp")
                .Expect("show", "/config/snmp",
                    "Read community  : public",
                    "Write community : ",
                    "Trap community  : traps",
                    "Trap host       : 127.0.0.1",
                    "Trap host       : 127.0.0.2",
                    "rouser: monitor auth: SHA authpw: xx crypto: AES cryptopw: yy oidtree: 1.3.6")
                .Expect("abort", "/config")
                .Expect("abort", "/");

            var configuration = session.Run(() => new GetSnmpConfiguration());

            Assert.Equal("public", configuration.ReadOnlyCommunity);
            Assert.Null(configuration.ReadWriteCommunity);
            Assert.Equal("traps", configuration.TrapCommunity);
            Assert.Equal(IPAddress.Parse("127.0.0.1"), configuration.TrapHost1);
            Assert.Equal(IPAddress.Parse("127.0.0.2"), configuration.TrapHost2);
            Assert.Null(configuration.TrapHost3);
            session.AssertAllSent();
        }

        [Fact]
        public void GetSnmpConfiguration_SnmpOff_IsNullAndNotActivated()
        {
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .Expect("config", "/config")
                .Expect("snmp", "/config/snmp", "Activating SNMP with default settings, type 'abort' to cancel.")
                .Expect("abort", "/config")
                .Expect("abort", "/");

            // Null means SNMP is off; sending abort right after the activation notice keeps the
            // read from switching it on.
            Assert.Null(session.Run(() => new GetSnmpConfiguration()));
            session.AssertAllSent();
        }

        [Fact]
        public void SetSnmpConfiguration_WritesEveryValueAndSaves()
        {
            // The activation notice after 'config snmp' must be tolerated. A null write community
            // becomes 'no write-community'. 'no trap-host' clears every host before the set ones
            // are added, so the empty second slot produces no command and the third is still
            // written.
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .Expect("config snmp", "/config/snmp", "Activating SNMP with default settings, type 'abort' to cancel.")
                .ExpectSilent(
                    "read-community public => /config/snmp",
                    "no write-community => /config/snmp",
                    "trap-community traps => /config/snmp",
                    "no trap-host => /config/snmp",
                    "trap-host 127.0.0.1 => /config/snmp",
                    "trap-host 127.0.0.3 => /config/snmp",
                    "end => /config",
                    "end => /",
                    "copy running start => /");

            session.Run(() => new SetSnmpConfiguration(new SnmpConfiguration
            {
                ReadOnlyCommunity = "public",
                TrapCommunity = "traps",
                TrapHost1 = IPAddress.Parse("127.0.0.1"),
                TrapHost3 = IPAddress.Parse("127.0.0.3")
            }));
            session.AssertAllSent();
        }

        [Fact]
        public void SetSnmpConfiguration_Null_DisablesSnmp()
        {
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .ExpectSilent("config => /config", "no snmp => /config", "end => /", "copy running start => /");

            session.Run(() => new SetSnmpConfiguration(null));
            session.AssertAllSent();
        }
    }
}
