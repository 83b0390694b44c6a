/*
 * Runs backup, restore, running-configuration reads and CLI scripts through the command runner.
 * Each test checks the task outcome and the status text set on the device node. In-memory classes
 * stand in for the device's configuration service and script executer; their Next, Failure and
 * Written properties choose what the device returns or refuses and expose what was written to it.
 * Each test starts a command, waits a bounded time, then checks the result, fault or cancellation
 * and the operation status. A failure shows differently per command: as a false result, a faulted
 * task, or only a status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.CommandRunner;
using DorroZa.Commands;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.Cli;
using DorroZa.Tests.ApplicationServices;
using DorroZa.Tests.Jobs;
using DorroZa.Tests.Services;
using DorroZa.Vendor;
using log4net;
using Xunit;
using Version = DorroZa.Common.Version;

namespace DorroZa.Tests.Commands
{
    /// <summary>
    /// Backup, restore, running configuration and CLI script commands, run by the application's
    /// command runner over the real backup service; only the device side is a test double.
    /// </summary>
    public class ConfigurationCommandTests : IDisposable
    {
        /// <summary>
        /// Upper bound for every wait, so a hung command fails the test instead of blocking it.
        /// </summary>
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(10);
        private static readonly ILog s_log = LogManager.GetLogger(typeof(ConfigurationCommandTests));
        private readonly AppKit m_kit = new AppKit();
        private readonly TempFolder m_folder = new TempFolder();
        /// <summary>
        /// Shared by the backup service and the running-configuration tests, so Next and Failure
        /// set in one step also apply to later steps of the same test.
        /// </summary>
        private readonly RunningConfigurations m_device = new RunningConfigurations();
        private readonly BufferedService m_runner;
        private readonly DorroZa.Services.Backup.Service m_backup;
        private readonly IVendorDeviceNode m_switch;

        public ConfigurationCommandTests()
        {
            // Both services take their settings from the temp folder, which field initializers
            // have already created.
            m_runner = new BufferedService(new InlineUiThread(), m_folder.Settings(), new RunningCommands(), s_log);
            m_backup = new DorroZa.Services.Backup.Service(m_folder.Settings(), new FileSystemService(), new Branding(),
                new NoProcesses(), s_log, new TimeProvider(), m_device);
            m_switch = m_kit.AddDevice("10.0.0.5", "sw1");
            m_switch.FirmwareVersion = Version.Parse("4.16.0");
            m_switch.ChassisId = LldpChassisId.MacAddress("00:07:7c:00:00:05");
        }

        public void Dispose()
        {
            m_kit.Dispose();
            m_folder.Dispose();
        }

        /// <summary>
        /// Builds the backup through its factory so the given token reaches the command; an already
        /// cancelled token cancels the run.
        /// </summary>
        private Task<bool> Backup(CancellationToken token) =>
            m_runner.RunCommand(m_switch, new BackupCommandFactory(m_backup, s_log, new DeviceReferenceFactory()).Create(m_switch, token));

        [Fact]
        public void Backup_is_restored_to_the_device_and_a_refused_restore_is_shown_on_it()
        {
            // The backup reads this text as the running configuration. The restore must then write
            // bytes that start with it, followed by a line the backup adds that begins with
            // '#>>>'.
            m_device.Next = "hostname sw1";
            var backup = new BackupCommand(m_switch, m_backup, s_log, CancellationToken.None, new DeviceReferenceFactory());
            Assert.True(m_runner.RunCommand(m_switch, backup).Wait(Patience));
            Assert.Equal("Backup complete", m_switch.OperationStatus);
            var restores = new RestoreCommandFactory(m_backup, s_log, new NoScanner(), new DeviceReferenceFactory());

            Assert.True(m_runner.RunCommand(m_switch, restores.Create(m_switch, backup.Result)).Wait(Patience));

            Assert.StartsWith("hostname sw1\n#>>>", Encoding.UTF8.GetString(m_device.Written));
            Assert.Equal("Restore complete. Could not determine new IP for restored device.", m_switch.OperationStatus);

            // The same backup is restored again while the device refuses writes. The task still
            // completes without fault, since Wait returns true, and only the status reports the
            // failure.
            m_device.Failure = new InvalidOperationException("refused");
            Assert.True(m_runner.RunCommand(m_switch, restores.Create(m_switch, backup.Result)).Wait(Patience));

            Assert.Equal("Failed to restore configuration", m_switch.OperationStatus);
        }

        [Fact]
        public void Replace_reads_the_firmware_of_a_simulated_taldevik_backup()
        {
            using (var jobs = new JobKit())
            {
                jobs.Discover();
                var node = jobs.Node("redfox");
                var backup = new BackupCommand(node, jobs.Get<DorroZa.Services.Backup.IService>(), s_log, CancellationToken.None, jobs.Get<IDeviceReferenceFactory>());

                // The backup runs against a discovered simulated device, and the firmware version
                // parsed from the saved file must equal that device's own.
                Assert.True(jobs.Get<ICommandRunnerService>().RunCommand(node, backup).Wait(JobKit.Patience));

                var firmware = new ConfigurationBackupParser(new FileSystemService()).GetFirmwareVersion(backup.Result);
                Assert.Equal(jobs.Device("redfox").FirmwareVersion, firmware);
            }
        }

        [Fact]
        public void Refused_backup_returns_false_and_a_cancelled_one_reads_as_cancelled()
        {
            // A refused backup completes with false and puts the error message in parentheses in
            // the status. A pre-cancelled token cancels the task instead, so Wait throws. Neither
            // attempt leaves a stored backup.
            m_device.Failure = new InvalidOperationException("refused");

            var refused = Backup(CancellationToken.None);

            Assert.True(refused.Wait(Patience));
            Assert.False(refused.Result);
            Assert.Equal("Backup Fail (refused)", m_switch.OperationStatus);

            var cancelled = Backup(new CancellationToken(true));

            Assert.Throws<AggregateException>(() => cancelled.Wait(Patience));
            Assert.True(cancelled.IsCanceled);
            Assert.Empty(m_backup.Enumerate(new DeviceReferenceFactory().Create(m_switch)));
        }

        [Fact]
        public void Running_configuration_is_handed_back_and_a_refusal_faults_and_is_shown()
        {
            // Unlike backup, a refused read faults the returned task, and the status again carries
            // the error message in parentheses.
            var commands = new GetRunningConfigurationCommandFactory(m_device, s_log, new DeviceReferenceFactory());
            m_device.Next = "hostname sw1";

            var read = m_runner.RunCommand(m_switch, commands.Create(m_switch, CancellationToken.None));

            Assert.True(read.Wait(Patience));
            Assert.Equal("hostname sw1", Encoding.UTF8.GetString(read.Result));
            Assert.Equal("Running configuration retrieved", m_switch.OperationStatus);

            m_device.Failure = new InvalidOperationException("refused");
            var refused = m_runner.RunCommand(m_switch, commands.Create(m_switch, CancellationToken.None));

            Assert.Throws<AggregateException>(() => refused.Wait(Patience));
            Assert.Equal("Retrieval of running configuration failed (refused)", m_switch.OperationStatus);
        }

        [Fact]
        public void Cli_script_echoes_each_command_with_its_output_and_a_refusal_becomes_the_devices_answer()
        {
            var other = m_kit.AddDevice("10.0.0.6", "sw2");
            var executer = new ScriptedDevices();
            var service = new DorroZa.ApplicationServices.Cli.Service(
                new CliScriptCommandFactory(executer, new DeviceReferenceFactory()), m_runner, new NetworkTraversalOperations());
            var answers = new Dictionary<IVendorDeviceNode, string>();

            // The callback stores answers in a shared dictionary under a lock, so answers for both
            // devices are kept whatever thread reports them.
            var run = service.ExecuteScript(m_kit.Network, new[] { m_switch, other }, "show ip\nshow empty", false,
                (device, answer) => { lock (answers) answers[device] = answer; });

            Assert.True(run.Wait(Patience));
            var nl = Environment.NewLine;
            // The 'show ip' output is the address, a CRLF, an empty line and 'up'. The expected
            // answer echoes '> show ip', drops the empty line, prefixes each remaining line with
            // '< ' and ends it with the platform newline. 'show empty' contributes only its echo.
            // The refused device's answer is just the exception message.
            Assert.Equal($"> show ip\r\n< 10.0.0.5{nl}< up{nl}\r\n> show empty\r\n", answers[m_switch]);
            Assert.Equal("connection refused", answers[other]);
            // The executer receives the whole script text as one string, not split into lines.
            Assert.Equal("show ip\nshow empty", executer.Script);
        }

        /// <summary>
        /// The running configuration as the device gives and takes it; the real one goes over
        /// HTTP or the CLI.
        /// </summary>
        private sealed class RunningConfigurations : DorroZa.Services.Config.IService
        {
            /// <summary>
            /// Text the next read returns, encoded as UTF-8.
            /// </summary>
            public string Next { get; set; }
            public byte[] Written { get; private set; }
            /// <summary>
            /// When set, both reads and writes fail with this exception.
            /// </summary>
            public Exception Failure { get; set; }

            public Task<byte[]> GetRunningConfigurationAsync(IDeviceReference deviceReference, CancellationToken cancellationToken)
            {
                // Cancellation is checked first, so a cancelled token wins even over a set Failure
                // and no bytes are returned.
                cancellationToken.ThrowIfCancellationRequested();
                return Failure != null ? Task.FromException<byte[]>(Failure) : Task.FromResult(Encoding.UTF8.GetBytes(Next));
            }

            public Task SetRunningConfigurationAsync(IDeviceReference deviceReference, byte[] configurationFileContents, CancellationToken canncellationToken)
            {
                // The failure is thrown directly instead of being returned as a faulted task.
                if (Failure != null)
                    throw Failure;
                // Only the most recent write is kept.
                Written = configurationFileContents;
                return Task.FromResult(0);
            }
        }

        /// <summary>
        /// Answers each line of the script at 10.0.0.5 and refuses the connection elsewhere.
        /// </summary>
        private sealed class ScriptedDevices : IScriptExecuter
        {
            public string Script { get; private set; }

            public IEnumerable<CommandOutput> Execute(IDeviceReference deviceReference, string commands, CancellationToken token)
            {
                // Only the first switch's address gets answers; every other device gets this
                // exception, whose message the test expects as that device's answer.
                if (!deviceReference.IpAddress.Equals(IPAddress.Parse("10.0.0.5")))
                    throw new InvalidOperationException("connection refused");
                // Recorded only for the answering device, so Script holds the text sent to it.
                Script = commands;
                // Produces one output per line split on '\n'; only 'show ip' has any output.
                return commands.Split('\n').Select(c => new CommandOutput
                {
                    Command = c,
                    Output = c == "show ip" ? deviceReference.IpAddress + "\r\n\r\nup\n" : ""
                });
            }
        }

        /// <summary>
        /// Any attempt to start an external process fails the command with this exception.
        /// </summary>
        private sealed class NoProcesses : IProcessStarter
        {
            public IProcess Start(string command, string arguments, bool redirectStandardInput = false, bool redirectStandardOutput = false,
                bool redirectStandardError = false, string workingDirectory = null, bool? useShellExecute = null) =>
                throw new InvalidOperationException("No process is started in this test.");
        }

        /// <summary>
        /// The restored device has no scanned network, so no scan may be asked for.
        /// </summary>
        private sealed class NoScanner : IDeviceScanner
        {
            /// <summary>
            /// Every scan throws, so a restore path that tried to scan would fail rather than
            /// report the status the test expects.
            /// </summary>
            public IEnumerable<IcmpScannedDevice> IcmpScan(IEnumerable<IPAddress> addresses) => throw new NotSupportedException();
            public IEnumerable<IpConfigScannedDevice> IpConfigScan(IPAddress networkAdapterAddress) => throw new NotSupportedException();
            public IEnumerable<DorroZa.Services.Port> GetPorts(IDeviceReference deviceReference, CancellationToken cancellationToken) => throw new NotSupportedException();
        }
    }
}
