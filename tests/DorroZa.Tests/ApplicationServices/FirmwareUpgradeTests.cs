/*
 * Runs the firmware upgrade service over the chain PC - a - b - c with a real command runner,
 * scheduling engine and network traversal, while FtpUpgrades records the order and overlap of
 * upgrade commands. All three devices are given architecture arm. Sequential upgrades go through
 * the NetworkWideTaskRunner, which refuses a second job while one is running and can cancel the
 * current one. NotUsed throws from every collaborator these paths do not call.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.CommandRunner;
using DorroZa.Commands;
using DorroZa.Commands.TaldeVik;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.Scheduling;
using DorroZa.Tests.Services;
using log4net;
using Xunit;
using Talrono = DorroZa.Commands.Talrono;
using UpgradeService = DorroZa.ApplicationServices.FirmwareUpgrade.Service;

namespace DorroZa.Tests.ApplicationServices
{
    /// <summary>
    /// Firmware upgrades of PC - a - b - c through the network-wide task runner and the command
    /// runner; the FTP upgrade command, the device's side, is a stand-in that records each call.
    /// </summary>
    public class FirmwareUpgradeTests : IDisposable
    {
        private readonly AppKit m_kit = new AppKit();
        private readonly TempFolder m_folder = new TempFolder();
        private readonly IVendorDeviceNode m_a, m_b, m_c;
        private readonly FtpUpgrades m_upgrades = new FtpUpgrades();
        /// <summary>
        /// Shared with the service, so tests can check IsIdle and call CancelRunning.
        /// </summary>
        private readonly NetworkWideTaskRunner m_runner = new NetworkWideTaskRunner(new InlineUiThread());
        private readonly UpgradeService m_service;
        private readonly FirmwareFile m_file = new FirmwareFile("fw", "fw.bin", DorroZa.Common.Version.Parse("4.16.0"));

        public FirmwareUpgradeTests()
        {
            var pc = m_kit.AddPc();
            m_a = m_kit.AddDevice("10.0.0.1", "a");
            m_b = m_kit.AddDevice("10.0.0.2", "b");
            m_c = m_kit.AddDevice("10.0.0.3", "c");
            // The PC is on port 1 of a; a's port 2 goes to b's port 1, and b's port 2 to c's port
            // 1.
            m_kit.LinkPc(pc, m_a, 1);
            m_kit.Link(m_a, 2, m_b, 1);
            m_kit.Link(m_b, 2, m_c, 1);
            foreach (var device in new[] { m_a, m_b, m_c })
                device.Architecture = "arm";

            var ui = new InlineUiThread();
            var log = LogManager.GetLogger(typeof(FirmwareUpgradeTests));
            var time = new TimeProvider();
            var unused = new NotUsed();
            // The command runner keeps its settings in the temp folder; NotUsed fills every slot
            // these runs never reach.
            m_service = new UpgradeService(m_upgrades, unused, unused, new BufferedService(ui, m_folder.Settings(), new RunningCommands(), log),
                new StatusReporter(ui), log, unused, unused, new NetworkTraversalOperations(), new Engine(time, ui, log), time, unused, unused,
                m_kit.Vendor, m_runner);
        }

        public void Dispose()
        {
            m_kit.Dispose();
            m_folder.Dispose();
        }

        /// <summary>
        /// All three devices, no retry by default and no delay between tries; the other flags stay
        /// false.
        /// </summary>
        private Task Sequentially(int retryCount = 0) =>
            m_service.UpgradeSequentially(m_kit.Network, m_file, false, "ftp", new IKnownDeviceNode[] { m_a, m_b, m_c }, false, false, retryCount, TimeSpan.Zero, CancellationToken.None);

        [Fact]
        public void SequentialUpgradeGoesFarthestFirstOneAtATimeAndRetriesAFailure()
        {
            // c fails once: on the first call 1 > 0 throws and leaves failures at 0, and on the
            // retry 0 > 0 lets it pass.
            var failures = 1;
            m_upgrades.OnUpgrade = (device, token) =>
            {
                if (device == m_c && failures-- > 0)
                    throw new InvalidOperationException("transfer failed");
            };

            Assert.True(Sequentially(retryCount: 1).Wait(TimeSpan.FromSeconds(20)));

            // c twice for the retry, then b, then a: farthest from the PC first.
            Assert.Equal(new[] { m_c, m_c, m_b, m_a }, m_upgrades.Started);
            // Never more than one upgrade command ran at a time.
            Assert.Equal(1, m_upgrades.MostAtOnce);
            Assert.True(m_runner.IsIdle);
        }

        [Fact]
        public void ParallelUpgradeRunsEveryDeviceAtOnce()
        {
            // Each upgrade blocks until all three have started, so the run only finishes if they
            // truly overlap.
            var allStarted = new CountdownEvent(3);
            m_upgrades.OnUpgrade = (device, token) =>
            {
                allStarted.Signal();
                Assert.True(allStarted.Wait(TimeSpan.FromSeconds(10)));
            };

            // m_a appears twice in the list but is upgraded only once.
            Assert.True(m_service.UpgradeParallel(m_file, false, "ftp", new IKnownDeviceNode[] { m_a, m_b, m_c, m_a }, false, false, 0, TimeSpan.Zero, CancellationToken.None)
                .Wait(TimeSpan.FromSeconds(20)));

            Assert.Equal(3, m_upgrades.MostAtOnce);
            // Sorted by hostname, because the start order of parallel upgrades is not fixed.
            Assert.Equal(new[] { m_a, m_b, m_c }, m_upgrades.Started.OrderBy(d => d.Hostname));
        }

        [Fact]
        public void CancellingTheRunnerAbortsTheRestAndFreesTheRunner()
        {
            var started = new ManualResetEventSlim();
            m_upgrades.OnUpgrade = (device, token) =>
            {
                started.Set();
                // Blocks until the runner's cancellation reaches this token, for at most 10
                // seconds.
                token.WaitHandle.WaitOne(TimeSpan.FromSeconds(10));
                token.ThrowIfCancellationRequested();
            };

            var upgrade = Sequentially();
            Assert.True(started.Wait(TimeSpan.FromSeconds(10)));
            Assert.False(m_runner.IsIdle);
            // A second sequential upgrade is refused with an exception thrown at once while the
            // runner is busy.
            Assert.IsType<InvalidOperationException>(Record.Exception(() => { Sequentially(); }));

            m_runner.CancelRunning();

            Assert.Throws<AggregateException>(() => upgrade.Wait(TimeSpan.FromSeconds(20)));
            Assert.True(upgrade.IsCanceled);
            // Only c started; b and a were never begun.
            Assert.Equal(new[] { m_c }, m_upgrades.Started);
            // Every device, whether it started or not, ends with this status.
            Assert.All(new[] { m_c, m_b, m_a }, d => Assert.Equal("Upgrade aborted.", d.OperationStatus));
            // The runner is free again once the cancelled job has ended.
            Assert.True(m_runner.IsIdle);
        }

        /// <summary>
        /// Each command enqueues its device, counts how many are running at once, then runs
        /// OnUpgrade with the token that was passed to Create.
        /// </summary>
        private sealed class FtpUpgrades : IFirmwareUpgradeViaFtpCommandFactory
        {
            private int m_running;
            private int m_mostAtOnce;

            /// <summary>
            /// The default does nothing, so an upgrade succeeds.
            /// </summary>
            public Action<IKnownDeviceNode, CancellationToken> OnUpgrade { get; set; } = (device, token) => { };

            public ConcurrentQueue<IKnownDeviceNode> Queue { get; } = new ConcurrentQueue<IKnownDeviceNode>();

            /// <summary>
            /// A copy of the queue in the order the commands started.
            /// </summary>
            public IKnownDeviceNode[] Started => Queue.ToArray();

            public int MostAtOnce => m_mostAtOnce;

            public ICommand Create(IKnownDeviceNode device, FirmwareFile firmwareFile, bool secondary, string server, CancellationToken cancellationToken)
            {
                return new GenericCommand(execute: (Action<ICommandStatusReporter>)(reporter =>
                {
                    Queue.Enqueue(device);
                    var running = Interlocked.Increment(ref m_running);
                    int most;
                    // Raises m_mostAtOnce to running without a lock: with m_mostAtOnce 1 and
                    // running 2 it swaps in 2, and it retries if another thread changed the value
                    // in between.
                    while (running > (most = m_mostAtOnce) && Interlocked.CompareExchange(ref m_mostAtOnce, running, most) != most) { }
                    try
                    {
                        OnUpgrade(device, cancellationToken);
                    }
                    finally
                    {
                        // In finally, so a throwing OnUpgrade still lowers the count.
                        Interlocked.Decrement(ref m_running);
                    }
                }));
            }
        }

        /// <summary>
        /// Collaborators these runs never reach: HTTP and Talrono upgrades, architecture and
        /// detail reads, backups and the firmware optimizer.
        /// </summary>
        private sealed class NotUsed : IFirmwareUpgradeViaHttpCommandFactory, Talrono.IFirmwareUpgradeViaHttpCommandFactory, IUpdateArchitectureCommandFactory,
            IUpdateDetailsCommandFactory, IBackupCommandFactory, DorroZa.Services.TaldeVik.FirmwareOptimizer.IService
        {
            public ICommand Create(IKnownDeviceNode device, FirmwareFile firmwareFile, bool secondary, CancellationToken cancellationToken, IDisposable upgradeContext) => throw new NotSupportedException();
            public ICommand Create(IKnownDeviceNode device, FirmwareFile firmwareFile, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IUpdateArchitectureCommand Create(IVendorDeviceNode vendorDeviceNode, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IUpdateDetailsCommand Create(IDeviceNode node, CancellationToken cancellationToken) => throw new NotSupportedException();
            ICommand<bool> IBackupCommandFactory.Create(IDeviceNode node, CancellationToken externalCancellationToken) => throw new NotSupportedException();
            /// <summary>
            /// The only member that returns something; all the others throw if called.
            /// </summary>
            public IDisposable CreateContext() => new CancellationTokenSource();
            public FirmwareFile Optimize(IDisposable context, IDeviceReference device, FirmwareFile firmwareFile) => throw new NotSupportedException();
        }
    }
}
