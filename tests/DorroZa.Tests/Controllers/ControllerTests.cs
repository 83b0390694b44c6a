/*
 * Starts each background controller against the AppKit project, made current through GlobalState,
 * then fires its trigger by hand. Triggers are a trap through TrapHost, an announcement through
 * the stub LldpListener, a command through a real command runner, or a due schedule through a
 * started Engine. Controllers and engines are registered by Started or StartedEngine, and Dispose
 * tears them down in reverse order before the kit, so nothing keeps running into the next test.
 * The stubs below either record what they were asked and signal an event the test waits on, or
 * throw NotSupportedException so an unexpected call surfaces.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Alarms;
using DorroZa.ApplicationServices.Links;
using DorroZa.ApplicationServices.Tagging;
using DorroZa.Commands;
using DorroZa.Common;
using DorroZa.Controllers;
using DorroZa.Models;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.Discovery.SdMdns;
using DorroZa.Services.Scheduling;
using DorroZa.Tests.ApplicationServices;
using DorroZa.Tests.Services;
using log4net;
using SnmpSharpNet;
using Xunit;
using Version = DorroZa.Common.Version;

namespace DorroZa.Tests.Controllers
{
    /// <summary>
    /// Each background controller, started as App starts it, reacting to its trigger: a trap, a
    /// due schedule, a finished command or an LLDP announcement.
    /// </summary>
    public class ControllerTests : IDisposable
    {
        /// <summary>
        /// The link-down and link-up trap OIDs the controllers react to, raised through TrapHost as
        /// if a device had sent them.
        /// </summary>
        private const string LinkDown = "1.3.6.1.6.3.1.1.5.3";
        private const string LinkUp = "1.3.6.1.6.3.1.1.5.4";
        private static readonly ILog s_log = LogManager.GetLogger(typeof(ControllerTests));
        private readonly AppKit m_kit = new AppKit();
        private readonly GlobalState m_globalState = new GlobalState();
        private readonly InlineUiThread m_ui = new InlineUiThread();
        private readonly TrapHost m_trapHost = new TrapHost();
        /// <summary>
        /// Everything started by a test, disposed by Dispose in reverse order of registration.
        /// </summary>
        private readonly List<IDisposable> m_disposables = new List<IDisposable>();

        public ControllerTests()
        {
            // Controllers find the project through GlobalState, so it is made current before any
            // controller starts; one test clears it again.
            m_globalState.CurrentlyOpenProject = m_kit.Project;
        }

        public void Dispose()
        {
            // Reversed so a controller stops before what was registered ahead of it, such as the
            // engine started for it, and the kit goes last.
            m_disposables.AsEnumerable().Reverse().ToList().ForEach(d => d.Dispose());
            m_kit.Dispose();
        }

        /// <summary>
        /// Registers before calling start, so a controller is disposed even when its start throws.
        /// </summary>
        private T Started<T>(T controller, Action<T> start) where T : IDisposable
        {
            m_disposables.Add(controller);
            start(controller);
            return controller;
        }

        /// <summary>
        /// Every device gets firmware 4.16.0; only devices given a chassis MAC get a ChassisId,
        /// which the backup test uses to separate a device that can be backed up from one that
        /// cannot.
        /// </summary>
        private IVendorDeviceNode Device(string ip, string chassisMac = null)
        {
            var device = m_kit.AddDevice(ip);
            if (chassisMac != null)
                device.ChassisId = LldpChassisId.MacAddress(chassisMac);
            device.FirmwareVersion = Version.Parse("4.16.0");
            return device;
        }

        /// <summary>
        /// Replaces the project's settings with fixed values except for the three the tests vary;
        /// automatic backup is switched on only when an interval is given, otherwise the interval
        /// is one day and its flag is false.
        /// </summary>
        private void UseSettings(decimal snmpAutoRefreshMinutes = 0, TimeSpan? backupEvery = null, bool autoDiscover = false)
        {
            m_kit.Project.Settings = new ProjectSettingsFactory().Create("public", false, DateTime.Now, backupEvery ?? TimeSpan.FromDays(1), backupEvery != null,
                new FirmwareUpgradeSettings(1, TimeSpan.Zero), false, snmpAutoRefreshMinutes, new AlarmMonitoringSettings(), autoDiscover, new SyslogSettings());
        }

        /// <summary>
        /// Registers the engine before starting it; callers pass it straight into Started, so it is
        /// always registered ahead of the controller that uses it.
        /// </summary>
        private Engine StartedEngine()
        {
            var engine = new Engine(new TimeProvider(), m_ui, s_log);
            m_disposables.Add(engine);
            engine.Start();
            return engine;
        }

        /// <summary>
        /// The bindings a link trap carries: ifIndex and ifOperStatus from the interfaces table,
        /// indexed by the interface number; an ifOperStatus of 1 means up and 2 means down.
        /// </summary>
        private static VbCollection LinkBindings(int ifIndex, int ifOperStatus) => new VbCollection
        {
            new Vb(new Oid("1.3.6.1.2.1.2.2.1.1." + ifIndex), new Integer32(ifIndex)),
            new Vb(new Oid("1.3.6.1.2.1.2.2.1.8." + ifIndex), new Integer32(ifOperStatus))
        };

        [Theory]
        [InlineData(false, AccessibilityState.Inaccessible)]
        [InlineData(true, AccessibilityState.Accessible)]
        public void Trap_marks_the_one_node_with_the_senders_address(bool addressIsShared, AccessibilityState expected)
        {
            var device = Device("10.0.0.1");
            if (addressIsShared)
                Device("10.0.0.9").IPAddress = device.IPAddress;
            device.SNMPReachable = AccessibilityState.Accessible;
            Started(new SnmpTrapController(m_globalState, m_trapHost, m_ui), c => c.Start());

            m_trapHost.Raise(IPAddress.Parse("10.0.0.1"), new Oid(LinkDown), new VbCollection());

            Assert.Equal(expected, device.SNMPReachable);
        }

        [Theory]
        [InlineData(LinkDown, 2, true, false)]
        [InlineData(LinkUp, 1, false, true)]
        public void Link_trap_sets_the_state_of_the_ports_connection(string trapOid, int ifOperStatus, bool upBefore, bool upAfter)
        {
            var left = Device("10.0.0.1", "00:11:B4:01:00:00");
            var right = Device("10.0.0.2", "00:11:B4:02:00:00");
            // Port 2 of left is linked to port 1 of right, and Ports[1] is port 2 of left, so this
            // is the connection the trap's ifIndex must resolve to.
            m_kit.Link(left, 2, right, 1);
            var connection = left.Ports[1].PortConnection;
            connection.Up = upBefore;
            left.SNMPReachable = AccessibilityState.Accessible;
            var monitor = new LinkMonitor(m_trapHost, s_log, m_ui, m_globalState);
            using (var commands = new CommandKit(m_kit, m_ui))
            {
                Started(new LinkController(m_globalState, monitor, m_ui, new NoConnectionScans(), new TimerFactory(), s_log, commands.Runner), c => c.Start());

                // The command kit is disposed right after the trap is raised; the assertions below
                // rely on the controller having handled the trap by then.
                m_trapHost.Raise(IPAddress.Parse("10.0.0.1"), new Oid(trapOid), LinkBindings(4097, ifOperStatus));
            }

            Assert.Equal(upAfter, connection.Up);
            // A link that comes up says nothing yet about SNMP, so reachability goes back to Unknown.
            Assert.Equal(upAfter ? AccessibilityState.Unknown : AccessibilityState.Accessible, left.SNMPReachable);
        }

        [Fact]
        public void Lldp_tables_changed_trap_from_a_new_address_is_walked_and_ping_scanned()
        {
            UseSettings(autoDiscover: true);
            var discovery = new RecordingDiscovery();
            using (var agent = new SnmpResponder(new KeyValuePair<string, AsnType>[0]))
            {
                // The SNMP client points at a local responder with no values, so walking the
                // loopback sender returns nothing, and discovery still goes on to the ping scan.
                Started(new AutoDiscoveryController(m_globalState, m_trapHost, m_ui, new HighLevelSnmpClient(new SnmpClientFactory(), agent.Port), discovery, s_log,
                    new LldpListener(), new DorroZaNodeFactory(new NoAttachedObjects()), new NoLocalInterfaces(), new NoMdns()), c => c.Start());

                m_trapHost.Raise(IPAddress.Loopback, new Oid(LinkDown), new VbCollection());
                m_trapHost.Raise(IPAddress.Loopback, new Oid("1.0.8802.1.1.2.0.0.1"), new VbCollection());

                // Waits up to 20 seconds for ScanIcmp; the assertion after the block checks it was
                // asked for exactly the trap sender's address.
                Assert.True(discovery.Scanned.Wait(TimeSpan.FromSeconds(20)));
            }

            Assert.Equal(new[] { IPAddress.Loopback }, discovery.Addresses);
        }

        [Fact]
        public void Auto_discovery_listens_only_while_the_open_projects_setting_is_on()
        {
            var mdns = new CountingMdns();
            // No project is open when the controller starts, so listening must follow project and
            // setting changes made afterwards.
            m_globalState.CurrentlyOpenProject = null;
            var controller = Started(new AutoDiscoveryController(m_globalState, m_trapHost, m_ui, new HighLevelSnmpClient(new SnmpClientFactory(), 161), new RecordingDiscovery(), s_log,
                new LldpListener(), new DorroZaNodeFactory(new NoAttachedObjects()), new NoLocalInterfaces(), mdns), c => c.Start());

            UseSettings(autoDiscover: false);
            m_globalState.CurrentlyOpenProject = m_kit.Project;
            // CountingMdns counts live subscriptions, so 0 here and 1 below show that the
            // controller subscribes when the open project's setting turns on, not when a project
            // opens with it off.
            Assert.Equal(0, mdns.Listening);

            UseSettings(autoDiscover: true);
            Assert.Equal(1, mdns.Listening);
            // App starts the controller after start-up may already have opened a project.
            controller.Start();
            // Still 1: a second Start must not add another mDNS subscription.
            Assert.Equal(1, mdns.Listening);
        }

        [Fact]
        public void Due_refresh_schedule_refreshes_the_unfiltered_devices()
        {
            var shown = Device("10.0.0.1");
            shown.SNMPReachable = AccessibilityState.Accessible;
            var filtered = Device("10.0.0.2");
            // The Filter tag is what keeps this device out of the refresh.
            filtered.GetAttachedObject<ITagHolder>().AddTag(CommonTags.Filter);
            // 0.005 minutes is 0.3 seconds, so the schedule comes due almost at once, well within
            // the ten-second wait.
            UseSettings(snmpAutoRefreshMinutes: 0.005m);
            var snmp = new RecordingSnmp();
            Started(new SnmpAutoRefreshController(m_globalState, StartedEngine(), snmp, new TimeProvider(), s_log), c => c.Start());

            Assert.True(snmp.Refreshed.Wait(TimeSpan.FromSeconds(10)));

            Assert.Equal(new IDeviceNode[] { shown }, snmp.Devices);
            // RecordingSnmp never touches reachability, so the change from Accessible to Unknown
            // is made by the controller around the refresh.
            Assert.Equal(AccessibilityState.Unknown, shown.SNMPReachable);
        }

        [Fact]
        public void Due_backup_schedule_backs_up_the_devices_that_can_be_backed_up()
        {
            var known = Device("10.0.0.1", "00:11:B4:01:00:00");
            Device("10.0.0.2");
            // A one-second interval both enables automatic backup and makes it due within the wait
            // below.
            UseSettings(backupEvery: TimeSpan.FromSeconds(1));
            var backup = new RecordingBackup();
            Started(new AutomaticBackupController(m_globalState, StartedEngine(), backup, m_kit.Vendor, s_log, new DeviceDescriptionFactory(), m_ui), c => c.Start());

            Assert.True(backup.BackedUp.Wait(TimeSpan.FromSeconds(10)));

            // Only the device with a chassis ID is passed on; the one added without it is left
            // out.
            Assert.Equal(new IDeviceNode[] { known }, backup.Devices);
        }

        /// <summary>
        /// Rows: a stored baseline whose text differs gives the difference alarm and status;
        /// identical text gives "same" and "Backup complete"; a baseline label that matches no
        /// stored backup gives the missing alarm.
        /// </summary>
        [Theory]
        [InlineData("hostname sw2", true, "Configuration baseline difference detected.", "difference")]
        [InlineData("hostname sw1", true, "Backup complete", "same")]
        [InlineData("hostname sw1", false, "Configuration baseline is missing.", "missing")]
        public void Finished_backup_is_compared_with_the_devices_baseline(string runningConfig, bool baselineStored, string status, string alarm)
        {
            using (var commands = new CommandKit(m_kit, m_ui))
            {
                var device = Device("10.0.0.1", "00:11:B4:01:00:00");
                // Stores a first backup directly through the backup service; in the stored rows
                // its label becomes the device's baseline.
                var stored = commands.Backup(device, "hostname sw1");
                // The fallback label is one SteppingClock never produces, so no backup carries it
                // and the baseline counts as missing.
                device.Baseline.BackupBaseline = baselineStored ? stored.Label : "2001-01-01 00:00:00";
                var alarms = new RecordingAlarms();
                Started(new BaselineController(m_globalState, m_ui, commands.Service, alarms, commands.Runner, new DeviceReferenceFactory()), c => c.Start());

                // The backup runs through the runner, which is what the controller observes before
                // comparing the new backup with the baseline.
                commands.RunBackupCommand(device, runningConfig);

                Assert.Equal(status, device.OperationStatus);
                Assert.Equal(alarm, alarms.Last);
            }
        }

        [Fact]
        public void Failed_backup_is_ignored_and_the_next_one_is_still_compared()
        {
            using (var commands = new CommandKit(m_kit, m_ui))
            {
                var device = Device("10.0.0.1", "00:11:B4:01:00:00");
                device.Baseline.BackupBaseline = commands.Backup(device, "hostname sw1").Label;
                var alarms = new RecordingAlarms();
                Started(new BaselineController(m_globalState, m_ui, commands.Service, alarms, commands.Runner, new DeviceReferenceFactory()), c => c.Start());

                // A null config makes the config stub throw, so the backup fails, its status
                // starts with "Backup Fail" and no alarm is posted; the next backup is still
                // compared, so the controller keeps listening after a failure.
                commands.RunBackupCommand(device, null);
                Assert.StartsWith("Backup Fail", device.OperationStatus);
                Assert.Null(alarms.Last);

                commands.RunBackupCommand(device, "hostname sw2");
                Assert.Equal("difference", alarms.Last);
            }
        }

        [Fact]
        public void Starting_a_command_clears_the_nodes_operation_status()
        {
            using (var commands = new CommandKit(m_kit, m_ui))
            {
                var device = Device("10.0.0.1", "00:11:B4:01:00:00");
                device.OperationStatus = "Configuration baseline is missing.";
                Started(new OperationStatusController(commands.Runner), c => c.Start());

                commands.Runner.RunCommand(device, new NoOpCommand()).Wait();

                // Starting even a no-op command makes the controller clear the status to an empty
                // string.
                Assert.Equal("", device.OperationStatus);
            }
        }

        [Fact]
        public void Lldp_announcement_links_this_computer_to_the_announced_port_only()
        {
            var pc = m_kit.AddPc();
            var device = Device("10.0.0.1", "00:11:B4:01:00:00");
            var lldp = new LldpListener();
            Started(new SelfLinkController(m_globalState, lldp, m_ui, s_log, new DorroZaConnectionFactory()), c => c.Start());

            // Port 2 is announced first, then port 0; a single connection to Ports[0] shows that
            // the later announcement replaces the link instead of adding a second one.
            lldp.Announce(device.ChassisId, device.Ports[2].PortId);
            lldp.Announce(device.ChassisId, device.Ports[0].PortId);

            var connection = Assert.Single(pc.Connections);
            Assert.Same(device, connection.Target);
            Assert.Same(device.Ports[0], connection.DevicePort);
        }

        /// <summary>
        /// Backs up through the program's own backup service and command runner; the device's
        /// running configuration is whatever the test sets; with none set the device is
        /// unreachable, as one whose address no simulated device owns.
        /// </summary>
        private sealed class CommandKit : IDisposable
        {
            /// <summary>
            /// Holds the backup files and settings; removed in Dispose.
            /// </summary>
            private readonly TempFolder m_folder = new TempFolder();
            private readonly RunningConfiguration m_device = new RunningConfiguration();

            public CommandKit(AppKit kit, IUIThreadSynchronizer ui)
            {
                // The real backup service, with the stepping clock for distinct labels, the config
                // stub as the device side, and a process starter that throws if used.
                Service = new DorroZa.Services.Backup.Service(m_folder.Settings(), new FileSystemService(), kit.Vendor, new NoProcesses(), s_log, new SteppingClock(), m_device);
                // A real runner, so controllers that take it see commands run through it.
                Runner = new DorroZa.ApplicationServices.CommandRunner.Service(ui, m_folder.Settings(), new RunningCommands(), s_log);
            }

            public DorroZa.Services.Backup.Service Service { get; }

            public ICommandRunnerService Runner { get; }

            /// <summary>
            /// Stores a backup directly, bypassing the runner so no controller reacts, and blocks
            /// on Result.
            /// </summary>
            public ConfigurationInfo Backup(IDeviceNode device, string config)
            {
                m_device.Next = config;
                return Service.Backup(new DeviceReferenceFactory().Create(device), CancellationToken.None).Result;
            }

            /// <summary>
            /// Runs a BackupCommand through the runner and waits for it; the tests assert right
            /// after, relying on the controllers having reacted by then.
            /// </summary>
            public void RunBackupCommand(IDeviceNode device, string config)
            {
                m_device.Next = config;
                Runner.RunCommand(device, new BackupCommand(device, Service, s_log, CancellationToken.None, new DeviceReferenceFactory())).Wait();
            }

            public void Dispose() => m_folder.Dispose();
        }

        private sealed class RunningConfiguration : DorroZa.Services.Config.IService
        {
            public string Next { get; set; }

            /// <summary>
            /// With Next null, the throw expression fires when the method is called, before any
            /// task exists, as for a device whose address no one owns; otherwise the UTF-8 bytes of
            /// Next are the running configuration.
            /// </summary>
            public Task<byte[]> GetRunningConfigurationAsync(IDeviceReference deviceReference, CancellationToken cancellationToken) => Next == null
                ? throw new IOException($"No device with IP address {deviceReference.IpAddress} found.")
                : Task.FromResult(Encoding.UTF8.GetBytes(Next));

            /// <summary>
            /// Writing a configuration is accepted and ignored.
            /// </summary>
            public Task SetRunningConfigurationAsync(IDeviceReference deviceReference, byte[] configurationFileContents, CancellationToken canncellationToken) => Task.FromResult(0);
        }

        /// <summary>
        /// Each reading is one minute later, so every backup gets its own file and label.
        /// </summary>
        private sealed class SteppingClock : ITimeProvider
        {
            private DateTime m_utc = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);
            public DateTime Now => UtcNow.ToLocalTime();
            /// <summary>
            /// Each read advances the stored time by a minute, and Now goes through UtcNow, so
            /// reading Now steps it too.
            /// </summary>
            public DateTime UtcNow => m_utc = m_utc.AddMinutes(1);
        }

        private sealed class NoProcesses : IProcessStarter
        {
            /// <summary>
            /// Throws, so any backup path that starts an external process fails these tests.
            /// </summary>
            public IProcess Start(string command, string arguments, bool redirectStandardInput = false, bool redirectStandardOutput = false,
                bool redirectStandardError = false, string workingDirectory = null, bool? useShellExecute = null) => throw new NotSupportedException();
        }

        private sealed class LldpListener : ILldpListener
        {
            public event Action<LldpInformation> AnnouncementEvent;
            /// <summary>
            /// Raises the event synchronously on the calling thread with only the chassis and port
            /// IDs set.
            /// </summary>
            public void Announce(LldpChassisId chassisId, LldpPortId portId) => AnnouncementEvent?.Invoke(new LldpInformation { ChassisId = chassisId, PortId = portId });
            /// <summary>
            /// No history: controllers see only announcements raised during the test.
            /// </summary>
            public IEnumerable<LldpInformation> QueryLastAnnoncements(Func<LldpInformation, bool> query) => new LldpInformation[0];
            public Task StartAsync() => Task.FromResult(0);
            public Task<LldpInformation> ListenForFrameOnInterface(MacAddress interfaceAddress, CancellationToken cancellationToken) => throw new NotSupportedException();
            public void Dispose() { }
        }

        private sealed class NoMdns : DorroZa.Services.Discovery.SdMdns.IDeviceScanner
        {
            public Task<IEnumerable<ScannedDevice>> ScanAsync(CancellationToken cancellationToken) => Task.FromResult(Enumerable.Empty<ScannedDevice>());
            /// <summary>
            /// A MemoryStream serves as a disposable subscription handle with nothing behind it.
            /// </summary>
            public IDisposable ListenForAnnouncements(Action<ScannedDevice> callback) => new MemoryStream();
        }

        private sealed class CountingMdns : DorroZa.Services.Discovery.SdMdns.IDeviceScanner, IDisposable
        {
            public int Listening { get; private set; }
            public Task<IEnumerable<ScannedDevice>> ScanAsync(CancellationToken cancellationToken) => Task.FromResult(Enumerable.Empty<ScannedDevice>());
            /// <summary>
            /// Each subscription raises the count and returns this object, so disposing any handle
            /// lowers it; Listening is the number of live subscriptions.
            /// </summary>
            public IDisposable ListenForAnnouncements(Action<ScannedDevice> callback) { Listening++; return this; }
            public void Dispose() => Listening--;
        }

        private sealed class NoLocalInterfaces : ILocalInterface
        {
            /// <summary>
            /// Never raised, so no interface change reaches a controller.
            /// </summary>
            public event Action<IList<InterfaceDescriptor>> ChangeEvent;
            public IEnumerable<InterfaceDescriptor> Enumerate() => new InterfaceDescriptor[0];
            public void Dispose() { }
        }

        private sealed class NoAttachedObjects : IAttachedObjectConstructorsFactory
        {
            /// <summary>
            /// No attached-object constructors, so nodes built by the factory carry none.
            /// </summary>
            public IEnumerable<Func<INetworkNode, object>> Create() => new Func<INetworkNode, object>[0];
        }

        private sealed class NoOpCommand : ICommand
        {
            public bool IsCancelled => false;
            public bool IsCancellable => false;
            public void Prepare() { }
            public void Execute(ICommandStatusReporter commandStatusReporter) { }
            public void Apply() { }
            public void Cancel() { }
        }

        private sealed class NoConnectionScans : IUpdateConnectionsCommandFactory
        {
            /// <summary>
            /// Throws if the link controller asks for a connection scan.
            /// </summary>
            public ICommand Create(IDeviceNode node, CancellationToken cancellationToken) => throw new NotSupportedException();
        }

        private sealed class RecordingDiscovery : DorroZa.ApplicationServices.Discovery.IService
        {
            public ManualResetEventSlim Scanned { get; } = new ManualResetEventSlim();
            public IPAddress[] Addresses { get; private set; }

            /// <summary>
            /// Only the ping scan records its addresses and signals; the other scan kinds throw.
            /// </summary>
            public Task<IReadOnlyList<INetworkNode>> ScanIcmp(INetwork network, IEnumerable<IPAddress> addresses, CancellationToken cancellationToken)
            {
                Addresses = addresses.ToArray();
                Scanned.Set();
                return Task.FromResult<IReadOnlyList<INetworkNode>>(new INetworkNode[0]);
            }

            public Task<IReadOnlyList<INetworkNode>> ScanIpConfig(INetwork network, CidrAddress interfaceAddress, CancellationToken cancellationToken) => throw new NotSupportedException();
            public Task<IReadOnlyList<INetworkNode>> ScanMdns(INetwork network, CancellationToken cancellationToken) => throw new NotSupportedException();
        }

        private sealed class RecordingSnmp : DorroZa.ApplicationServices.Snmp.IService
        {
            public ManualResetEventSlim Refreshed { get; } = new ManualResetEventSlim();
            public IDeviceNode[] Devices { get; private set; }

            /// <summary>
            /// Only the selection overload records; the refresh test expects the controller to pass
            /// its already filtered devices here.
            /// </summary>
            public Task Refresh(INetwork network, IEnumerable<IDeviceNode> selection, CancellationToken cancellationToken)
            {
                Devices = selection.ToArray();
                Refreshed.Set();
                return Task.FromResult(0);
            }

            public Task Refresh(INetwork network, CancellationToken cancellationToken) => throw new NotSupportedException();
            public Task Refresh(INetwork network, Func<IDeviceNode, bool> selector, CancellationToken cancellationToken) => throw new NotSupportedException();
        }

        private sealed class RecordingBackup : DorroZa.ApplicationServices.Backup.IService
        {
            public ManualResetEventSlim BackedUp { get; } = new ManualResetEventSlim();
            public IDeviceNode[] Devices { get; private set; }

            /// <summary>
            /// Records the devices handed over and signals the waiting test.
            /// </summary>
            public Task Backup(IEnumerable<IDeviceNode> devices, CancellationToken cancellationToken)
            {
                Devices = devices.ToArray();
                BackedUp.Set();
                return Task.FromResult(0);
            }
        }

        /// <summary>
        /// Keeps the last baseline alarm posted: "difference", "missing" or "same".
        /// </summary>
        private sealed class RecordingAlarms : IAlarmService
        {
            public string Last { get; private set; }
            /// <summary>
            /// A false flag leaves Last unchanged, so only a missing baseline writes "missing".
            /// </summary>
            public void PostMissingConfigurationBaseline(IKnownDeviceNode node, bool baselineIsMissing) => Last = baselineIsMissing ? "missing" : Last;
            /// <summary>
            /// Both outcomes write, so a matching backup shows as "same"; Last stays null until one
            /// of these two is posted.
            /// </summary>
            public void PostConfigurationBaselineDifference(IKnownDeviceNode node, bool hasBaselineDifference) => Last = hasBaselineDifference ? "difference" : "same";
            public event Action Reloaded;
            public event Action<IAlarm, AlarmStatus> AlarmAdded;
            public event Action<IAlarm> AlarmRemoved;
            public event Action<bool> HasActiveAlarmsChanged;
            public IAlarm[] GetAlarmsSnapshot() => new IAlarm[0];
            public void Freeze() { }
            public void Thaw() { }
            public void Initialize(IProject project) { }
            public void Stop() { }
            public void Dispose() { }
        }
    }
}
