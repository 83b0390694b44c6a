/*
 * Drives the TaldeVik device action commands through scripted sessions. GetSystemInfo parses name
 * and value lines from show sys, trims their padding, and returns nothing on firmware before
 * 4.13.2. UpgradeFirmwareViaUrl collects output until a reboot or error line. FactoryReset answers
 * the confirmation question with y and then reads the erase message. Reboot sends a single command
 * from root.
 */
using System;
using DorroZa.Cli.Commands.Exceptions;
using DorroZa.Cli.TaldeVik.Commands;
using Xunit;

namespace DorroZa.Tests.Cli
{
    /// <summary>System info, firmware upgrade, factory reset and reboot.</summary>
    public class DeviceActionTests
    {
        [Fact]
        public void GetSystemInfo_ParsesArchitecturePlatformAndProduct()
        {
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .Expect("show sys", "/",
                    "System information",
                    "Architecture   : arm-cortex-a9    ",
                    "Platform       : zynq             ",
                    "Product Family : TV-Switch        ");

            var info = session.Run(() => new GetSystemInfo());

            // Values come back without the trailing spaces the device pads its columns with.
            Assert.Equal("arm-cortex-a9", info.Architecture);
            Assert.Equal("zynq", info.Platform);
            Assert.Equal("TV-Switch", info.Product);
            session.AssertAllSent();
        }

        [Fact]
        public void GetSystemInfo_BeforeVersion4_13_2_ReportsNothing()
        {
            // On 4.12.0 the command is still sent, but the fields stay null even though the output
            // holds an architecture line.
            var session = new ScriptedCliSession().TaldeVikLogin("4.12.0")
                .Expect("show sys", "/", "Architecture   : arm-cortex-a9    ");

            var info = session.Run(() => new GetSystemInfo());

            Assert.Null(info.Architecture);
            Assert.Null(info.Product);
            session.AssertAllSent();
        }

        [Theory]
        [InlineData(true, "upgrade pri http://127.0.0.1/image.pkg", "Rebooting system ...")]
        [InlineData(false, "upgrade sec http://127.0.0.1/image.pkg", "Error: image checksum mismatch")]
        public void UpgradeFirmwareViaUrl_ReadsUntilRebootOrError(bool primary, string command, string lastLine)
        {
            var session = new ScriptedCliSession().TaldeVikLogin("5.1.0")
                .Expect(command, null, "Downloading image ... done", lastLine, "not read");

            var output = session.Run(() => new UpgradeFirmwareViaUrl(new Uri("http://127.0.0.1/image.pkg"), primary));

            // The collected lines are joined with CRLF and exclude anything after the stop line.
            Assert.Equal("Downloading image ... done\r\n" + lastLine, output);
            session.AssertAllSent();
        }

        [Fact]
        public void FactoryReset_ConfirmsOnceAskedAndWaitsForErase()
        {
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .Expect("factory-reset", null, "factory-reset", "Factory Reset -- Restore factory default settings.", "Are you sure (y/N)?")
                .Expect("y", null, "Erasing all certificate and config files.");

            session.Run(() => new FactoryReset());
            session.AssertAllSent();
        }

        [Fact]
        public void FactoryReset_ConnectionLostBeforeQuestion_Fails()
        {
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .Expect("factory-reset", null, "factory-reset", "% Permission denied");

            // When the output ends without the question, the command throws CommandEofException
            // instead of sending y.
            Assert.Throws<CommandEofException>(() => session.Run(() => new FactoryReset()));
        }

        [Fact]
        public void Reboot_SendsRebootFromRoot()
        {
            var session = new ScriptedCliSession().TaldeVikLogin("4.21.0")
                .Expect("reboot", null);

            session.Run(() => new Reboot());
            session.AssertAllSent();
        }
    }
}
