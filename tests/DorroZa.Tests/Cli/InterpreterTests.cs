/*
 * Checks how the TaldeVik interpreter connects. It sends no interactive, then show version, and
 * takes the OS version from whichever output line carries one, in either banner style shown. When
 * no line carries a version, Connect throws CommandErrorException and the interpreter ends up
 * disconnected.
 */
using System.Threading;
using DorroZa.Cli.Commands.Exceptions;
using Xunit;

namespace DorroZa.Tests.Cli
{
    public class InterpreterTests
    {
        [Theory]
        [InlineData(@"  \\/ Velnotix TaldeVik v4.21.3 build 7", "4.21.3")]
        [InlineData("DRAVEVIO NEOS v5.1.2 (c)", "5.1.2")]
        public void Connect_ReadsOsVersionFromBanner(string banner, string version)
        {
            var session = new ScriptedCliSession()
                .Expect("no interactive", "/", "no interactive")
                .Expect("show version", "/", "Hardware: TV-8", banner);

            using (var interpreter = new DorroZa.Cli.TaldeVik.Interpreter(session, new DorroZa.Cli.Configuration()))
            {
                interpreter.Connect(CancellationToken.None, "127.0.0.1", "admin", "admin");

                Assert.Equal(DorroZa.Common.Version.Parse(version), interpreter.OsVersion);
                // HostAddress reports the host name passed to Connect.
                Assert.Equal("127.0.0.1", interpreter.HostAddress);
                Assert.True(interpreter.IsConnected);
            }
        }

        [Fact]
        public void Connect_WithoutVersionBanner_FailsAndDisconnects()
        {
            var session = new ScriptedCliSession()
                .Expect("no interactive", "/", "no interactive")
                .Expect("show version", "/", "Hardware: TV-8");

            using (var interpreter = new DorroZa.Cli.TaldeVik.Interpreter(session, new DorroZa.Cli.Configuration()))
            {
                Assert.Throws<CommandErrorException>(() => interpreter.Connect(CancellationToken.None, "127.0.0.1", "admin", "admin"));
                // The failed Connect must not leave the interpreter marked as connected.
                Assert.False(interpreter.IsConnected);
            }
        }
    }
}
