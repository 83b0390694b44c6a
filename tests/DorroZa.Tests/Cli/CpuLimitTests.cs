/*
 * Checks the commands that read and write the CPU bandwidth limit over a scripted CLI session.
 * Each test logs in and lists the exact commands to be sent, with the context path reported after
 * each one and any output lines. It then runs the command and asserts that every scripted line was
 * sent. Reading parses auto, off, or a number with a unit, then leaves config with two aborts.
 * Writing enters config system, sends one line for the mode, and saves with copy running start.
 */
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Cli.TaldeVik.Commands.Dto.CPU;
using Xunit;

namespace DorroZa.Tests.Cli
{
    public class CpuLimitTests
    {
        [Theory]
        [InlineData("auto", CpuLimitMode.Auto, null, 0u)]
        [InlineData("off", CpuLimitMode.Disabled, null, 0u)]
        [InlineData("100 kbps", CpuLimitMode.Manual, CpuSpeedLimitUnit.KiloBitsPerSecond, 100u)]
        [InlineData("5 kfps", CpuLimitMode.Manual, CpuSpeedLimitUnit.KiloFramesPerSecond, 5u)]
        public void GetCpuLimitConfiguration_ParsesModeAndLimit(string output, CpuLimitMode mode, CpuSpeedLimitUnit? unit, uint speed)
        {
            // Expect takes a command, the context after it and its output lines; ExpectSilent
            // takes "command => context" strings that produce no output.
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .Expect("config system", "/config/system")
                .Expect("show cpu-bandwidth-limit", "/config/system", output)
                .ExpectSilent("abort => /config", "abort => /");

            var configuration = session.Run(() => new GetCpuLimitConfiguration());

            Assert.Equal(mode, configuration.CpuLimitMode);
            // For auto and off the limit can be null, hence the ?. and the ?? 0u.
            Assert.Equal(unit, configuration.CpuSpeedLimit?.Unit);
            Assert.Equal(speed, configuration.CpuSpeedLimit?.Speed ?? 0u);
            session.AssertAllSent();
        }

        [Fact]
        public void GetCpuLimitConfiguration_UnknownUnit_FailsAndReturnsToRoot()
        {
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .Expect("config system", "/config/system")
                .Expect("show cpu-bandwidth-limit", "/config/system", "100 parsecs")
                .ExpectSilent("abort => /config", "abort => /");

            // An unknown unit throws, yet the two aborts back to root are still expected, as
            // AssertAllSent confirms.
            Assert.Throws<DorroZa.Cli.Commands.Exceptions.CommandErrorException>(() => session.Run(() => new GetCpuLimitConfiguration()));
            session.AssertAllSent();
        }

        [Theory]
        [InlineData(CpuLimitMode.Auto, CpuSpeedLimitUnit.MegaBitsPerSecond, 0u, "cpu-bandwidth-limit auto")]
        [InlineData(CpuLimitMode.Manual, CpuSpeedLimitUnit.MegaBitsPerSecond, 10u, "cpu-bandwidth-limit 10M")]
        [InlineData(CpuLimitMode.Manual, CpuSpeedLimitUnit.FramesPerSecond, 500u, "cpu-bandwidth-limit 500 fps")]
        [InlineData(CpuLimitMode.Disabled, CpuSpeedLimitUnit.MegaBitsPerSecond, 0u, "no cpu-bandwidth-limit")]
        public void SetCpuLimitConfiguration_SendsLimitAndSaves(CpuLimitMode mode, CpuSpeedLimitUnit unit, uint speed, string command)
        {
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .ExpectSilent("config system => /config/system", command + " => /config/system", "end => /config", "end => /", "copy running start => /");

            session.Run(() => new SetCpuLimitConfiguration(new CpuLimitConfiguration
            {
                CpuLimitMode = mode,
                CpuSpeedLimit = new CpuSpeedLimit { Unit = unit, Speed = speed }
            }));
            session.AssertAllSent();
        }
    }
}
