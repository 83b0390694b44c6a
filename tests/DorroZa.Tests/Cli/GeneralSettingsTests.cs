/*
 * Checks the TaldeVik commands that change general device settings over scripted sessions. A
 * MemberData table pairs a factory for each command with the config context it enters and the
 * lines it must send there. One theory wraps those lines in config <context> and two end commands.
 * Reference<T> arguments carry a three-way choice: a null reference leaves a setting alone, a
 * reference holding null removes it, and one holding a value replaces it. Further facts cover a
 * rejected gateway removal, setting the clock from a fixed host time, and the basic setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DorroZa.Cli;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Common;
using ICommand = DorroZa.Cli.ICommand;
using Xunit;

namespace DorroZa.Tests.Cli
{
    public class GeneralSettingsTests
    {
        /// <summary>
        /// Now and UtcNow return the same fixed value, so the date line sent to the device is
        /// predictable.
        /// </summary>
        private class FixedTime : ITimeProvider
        {
            public DateTime Now => new DateTime(2024, 3, 5, 14, 7, 9);
            public DateTime UtcNow => Now;
        }

        public static IEnumerable<object[]> ContextSettings()
        {
            // A new server first removes the existing one, then adds the new one, and then sets
            // the poll interval.
            yield return new object[] { (Func<ICommand>)(() => new SetSntpConfiguration(new Reference<string>("127.0.0.1"), new Reference<ushort>(64))),
                "sntp", new[] { "no server", "server 127.0.0.1", "poll-interval 64" } };
            // A reference holding null removes the server, and the poll interval goes with it.
            yield return new object[] { (Func<ICommand>)(() => new SetSntpConfiguration(new Reference<string>(null), new Reference<ushort>(64))),
                "sntp", new[] { "no server" } };
            // The null second argument adds no line beyond the server change.
            yield return new object[] { (Func<ICommand>)(() => new SetSyslogConfiguration(new Reference<string>("127.0.0.1"), null)),
                "logging", new[] { "no server", "server 127.0.0.1" } };
            // Forwarding true sends the positive form, and the name server is removed before the
            // new one is added; the trailing null adds nothing.
            yield return new object[] { (Func<ICommand>)(() => new SetGeneralNetworkConfiguration(new Reference<IPAddress>(IPAddress.Parse("127.0.0.1")), new Reference<bool>(true), new Reference<IPAddress>(IPAddress.Parse("127.0.0.53")), null)),
                "ip", new[] { "default-gateway 127.0.0.1", "forwarding", "no name-server", "name-server 127.0.0.53" } };
            // False sends no forwarding, and the null gateway and name server send nothing at all.
            yield return new object[] { (Func<ICommand>)(() => new SetGeneralNetworkConfiguration(null, new Reference<bool>(false), null, null)),
                "ip", new[] { "no forwarding" } };
            // Enum names map to tz identifiers: the underscore after the region becomes "/" and
            // _Minus_ becomes "-". So Etc_GMT_Minus_1 becomes Etc/GMT-1, and
            // Africa_Porto_Minus_Novo becomes Africa/Porto-Novo.
            yield return new object[] { (Func<ICommand>)(() => new SetTimeZoneConfiguration(DorroZa.Common.TimeZone.Etc_GMT_Minus_1)),
                "system", new[] { "timezone Etc/GMT-1" } };
            yield return new object[] { (Func<ICommand>)(() => new SetTimeZoneConfiguration(DorroZa.Common.TimeZone.Africa_Porto_Minus_Novo)),
                "system", new[] { "timezone Africa/Porto-Novo" } };
        }

        [Theory]
        [MemberData(nameof(ContextSettings))]
        public void SettingCommands_SendTheirLinesInTheirContext(Func<ICommand> command, string context, string[] lines)
        {
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .ExpectSilent($"config {context} => /config/{context}")
                .ExpectSilent(lines.Select(line => $"{line} => /config/{context}").ToArray())
                .ExpectSilent("end => /config", "end => /");

            session.Run(command);
            session.AssertAllSent();
        }

        [Theory]
        [InlineData(true, "% Entry not found")]
        [InlineData(false, "% Invalid command")]
        public void SetGeneralNetworkConfiguration_RemovingGateway_AcceptsOnlyEntryNotFound(bool accepted, string output)
        {
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .ExpectSilent("config ip => /config/ip")
                .Expect("no default-gateway", "/config/ip", output);
            // Success leaves with end twice, while failure backs out with two aborts before the
            // exception.
            if (accepted)
                session.ExpectSilent("end => /config", "end => /");
            else
                session.ExpectSilent("abort => /config", "abort => /");

            // Only the gateway reference is given, and it holds null, so no default-gateway is the
            // sole setting line.
            var command = new SetGeneralNetworkConfiguration(new Reference<IPAddress>(null), null, null, null);
            if (accepted)
                session.Run(() => command);
            else
                Assert.Throws<DorroZa.Cli.Commands.Exceptions.CommandErrorException>(() => session.Run(() => command));
            session.AssertAllSent();
        }

        [Fact]
        public void SetDeviceTimeToCurrentHostTime_SendsHostTime()
        {
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .ExpectSilent("date 2024-03-05 14:07:09 => /");

            session.Run(() => new SetDeviceTimeToCurrentHostTime(new FixedTime()));
            session.AssertAllSent();
        }

        [Fact]
        public void BasicSetup_NewAddress_ReentersConfigBeforeSystem()
        {
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .ExpectSilent("config => /config")
                .Expect("show iface", "/config",
                    "Name    Status  Address",
                    "-------------------------------",
                    "vlan1   UP      192.168.2.200/24",
                    "-------------------------------")
                .ExpectSilent(
                    "iface vlan1 => /config/iface-vlan1",
                    "no inet static 192.168.2.200/24 => /config/iface-vlan1",
                    "inet static 192.168.2.201/24 => /config/iface-vlan1",
                    "end => /config",
                    "end => /",
                    "config => /config",
                    "system => /config/system",
                    "hostname sw1 => /config/system",
                    "location \"lab\" => /config/system",
                    "end => /config",
                    "ip => /config/ip",
                    "default-gateway 192.168.2.1 => /config/ip",
                    "end => /config",
                    "end => /");

            session.Run(() => new BasicSetup(new CidrAddress("192.168.2.200/24"), new CidrAddress("192.168.2.201/24"), "sw1", "lab", IPAddress.Parse("192.168.2.1")));
            session.AssertAllSent();
        }

        [Fact]
        public void SetSntpConfiguration_NullServerReference_KeepsServerAndSetsPollInterval()
        {
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .ExpectSilent(
                    "config sntp => /config/sntp",
                    "poll-interval 64 => /config/sntp",
                    "end => /config",
                    "end => /");

            // A null server reference keeps the server, so only the poll interval is sent.
            session.Run(() => new SetSntpConfiguration(null, new Reference<ushort>(64)));
            session.AssertAllSent();
        }
    }
}
