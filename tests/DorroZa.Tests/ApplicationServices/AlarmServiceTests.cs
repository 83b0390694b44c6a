/*
 * Tests an alarm service and a trap list against a kit holding a project and devices: reachability
 * is changed on a device's SNMPReachable, and traps are raised through a test trap host.
 * AlarmServiceTests starts one service per test through StartService, which gives it the real
 * serializer, file system, CSV event appenders and temperature and SNR services over a CLI that
 * refuses every command. The service's effects are not waited on directly: assertions poll with
 * WaitFor. The saved AlarmList.xml is read through a stream that shares write and delete access,
 * so a read that meets a half-written file only fails that try. TrapDatabaseTests keeps a trap
 * list of one entry and checks which traps replace it and how a reader holding the list holds a
 * new trap back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Alarms;
using DorroZa.ApplicationServices.Alarms.Thresholds;
using DorroZa.ApplicationServices.Traps;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.Cli;
using DorroZa.Tests.Services;
using log4net;
using SnmpSharpNet;
using Xunit;

namespace DorroZa.Tests.ApplicationServices
{
    public class AlarmServiceTests : IDisposable
    {
        private const string LinkDown = "1.3.6.1.6.3.1.1.5.3";
        private const string LinkUp = "1.3.6.1.6.3.1.1.5.4";
        private const string RingDown = "1.3.6.1.4.1.16177.2.1.6.2.0.2";
        private const string RingUp = "1.3.6.1.4.1.16177.2.1.6.2.0.1";

        private readonly AppKit m_kit = new AppKit(new AlarmMonitoringSettings { Enabled = true });
        private readonly TrapHost m_trapHost = new TrapHost();
        private readonly IVendorDeviceNode m_device;
        /// <summary>
        /// Not readonly: the first test disposes this service and puts a restarted one here, and
        /// Dispose disposes whichever one is current.
        /// </summary>
        private AlarmService m_service;

        public AlarmServiceTests()
        {
            m_device = m_kit.AddDevice("10.0.0.1", "sw1");
            m_service = StartService();
        }

        /// <summary>
        /// Each call builds new collaborators but shares m_trapHost, so a trap raised in any test
        /// reaches every service started on this instance, including the one from the constructor.
        /// </summary>
        private AlarmService StartService(AppKit kit = null)
        {
            kit = kit ?? m_kit;
            var fileSystem = new FileSystemService();
            var time = new TimeProvider();
            var log = LogManager.GetLogger(typeof(AlarmServiceTests));
            // This GlobalState only reaches the temperature and SNR services; the alarm service
            // itself gets the project through Initialize.
            var globalState = new GlobalState { CurrentlyOpenProject = kit.Project };
            var service = new AlarmService(m_trapHost, new SnmpTrapParser(), log, new AlarmsSerializer(fileSystem, new XmlIo()), time,
                new InlineUiThread(), new EventAppenderFactory(new CsvIo(fileSystem, new CsvHelper.CsvFactory(), new CsvIoStreamFactory(fileSystem)), fileSystem, log, time),
                new TemperatureService(globalState, new NoCli(), time), new SnrService(globalState, new NoCli(), time), new DeviceFactory());
            service.Initialize(kit.Project);
            return service;
        }

        public void Dispose()
        {
            m_service.Dispose();
            m_kit.Dispose();
        }

        /// <summary>
        /// Polls every 20 ms and fails with "timed out" once 10 s have passed. The deadline is
        /// checked only after a failed try, so a condition that becomes true at the last moment
        /// still passes.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!Try(condition))
            {
                Assert.True(DateTime.UtcNow < deadline, "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// The saved list is read while the service may be writing it.
        /// </summary>
        private static bool Try(Func<bool> condition)
        {
            // Only IOException and XmlException count as "not yet"; any other exception, such as a
            // missing element giving NullReferenceException, fails the test at once.
            try { return condition(); }
            catch (Exception ex) when (ex is IOException || ex is System.Xml.XmlException) { return false; }
        }

        private string AlarmListPath => Path.Combine(m_kit.Project.DataDirectory, "AlarmList.xml");

        /// <summary>
        /// Reads the saved list without locking the service out of saving it again.
        /// </summary>
        private XElement[] StoredAlarms()
        {
            // FileShare.ReadWrite | FileShare.Delete lets the service overwrite or replace the
            // file while this stream is open. A partly written file then raises XmlException,
            // which Try turns into false.
            using (var stream = new FileStream(AlarmListPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                return XDocument.Load(stream).Root.Elements("Alarm").ToArray();
        }

        /// <summary>
        /// Each call reads the file again, so the two StoredAlarm(0) calls at 687 may see two
        /// different saves.
        /// </summary>
        private XElement StoredAlarm(int index) => StoredAlarms()[index];

        /// <summary>
        /// The single varbind's OID ends in 4095 + port with value 2. For example, port 2 gives
        /// suffix 4097, which the link-down test expects to land on m_device.Ports[1].
        /// </summary>
        private void SendTrap(string trapOid, IPAddress from, int port)
        {
            m_trapHost.Raise(from, new Oid(trapOid), new VbCollection { new Vb(new Oid("1.3.6.1.2.1.2.2.1.8." + (4095 + port)), new Integer32(2)) });
        }

        [Fact]
        public void LosingSnmpRaisesAnAlarmThatRegainingClearsAndAcknowledgingIsSaved()
        {
            m_device.SNMPReachable = AccessibilityState.Inaccessible;
            // A device going inaccessible is enough to raise an alarm; no trap is sent in this
            // test.
            WaitFor(() => m_service.GetAlarmsSnapshot().Length == 1);
            var alarm = Assert.IsType<SnmpAccessibilityAlarm>(m_service.GetAlarmsSnapshot()[0]);
            Assert.True(alarm.IsActive);
            Assert.Equal(1u, alarm.Number);
            Assert.Equal("sw1", alarm.Hostname);

            m_device.SNMPReachable = AccessibilityState.Accessible;
            // This waits on the alarm object taken earlier, so the service clears that same
            // instance rather than replacing it in the list.
            WaitFor(() => !alarm.IsActive);
            Assert.Equal("SNMP accessible (was inaccessible)", alarm.Label);
            Assert.NotNull(alarm.Duration);

            alarm.Acknowledge();
            // Acknowledging goes through the alarm alone, yet it must reach the saved file,
            // together with the cleared state.
            WaitFor(() => StoredAlarm(0).Element("IsAcknowledged").Value == "True" && StoredAlarm(0).Element("IsActive").Value == "False");

            // Losing it again is a new alarm with the next number.
            m_device.SNMPReachable = AccessibilityState.Inaccessible;
            WaitFor(() => m_service.GetAlarmsSnapshot().Length == 2);
            Assert.Equal(2u, m_service.GetAlarmsSnapshot()[1].Number);

            // A restarted service reloads the list from the project and keeps numbering on.
            WaitFor(() => StoredAlarms().Length == 2);
            m_service.Dispose();
            m_service = StartService();
            var loaded = m_service.GetAlarmsSnapshot();
            Assert.Equal(new[] { false, true }, loaded.Select(a => a.IsActive));
            Assert.True(loaded[0].IsAcknowledged);
            // The device is still inaccessible from before the restart, so it is set accessible
            // first to make the next line a fresh loss. The third alarm being numbered 3 shows the
            // next number was reloaded.
            m_device.SNMPReachable = AccessibilityState.Accessible;
            m_device.SNMPReachable = AccessibilityState.Inaccessible;
            WaitFor(() => m_service.GetAlarmsSnapshot().Length == 3);
            Assert.Equal(3u, m_service.GetAlarmsSnapshot()[2].Number);
        }

        [Fact]
        public void TurningMonitoringOnLoadsTheStoredAlarmsAndKeepsWhatWasChangedWhileItWasOff()
        {
            using (var kit = new AppKit())
            {
                var device = kit.AddDevice("10.0.0.5", "sw5");
                // The alarm is built and numbered by hand and saved with next number 2, before any
                // service exists for this kit.
                var earlier = new SnmpAccessibilityAlarm(DateTime.UtcNow.AddHours(-1), device.IPAddress, "sw5", "");
                earlier.Deactivate(DateTime.UtcNow);
                earlier.Number = 1;
                new AlarmsSerializer(new FileSystemService(), new XmlIo()).StoreAlarms(kit.Project, new AlarmCollection(2, new IAlarm[] { earlier }));
                // This kit has no monitoring settings given, so the service starts on a project
                // with monitoring off.
                var service = StartService(kit);
                try
                {
                    // The project was opened with monitoring off; turning it on loads the stored list.
                    kit.Project.Settings = Monitoring(true);
                    // Asserted without WaitFor: switching the settings must load the stored list
                    // before the setter returns.
                    var loaded = Assert.Single(service.GetAlarmsSnapshot());
                    Assert.Equal(1u, loaded.Number);
                    device.SNMPReachable = AccessibilityState.Inaccessible;
                    WaitFor(() => service.GetAlarmsSnapshot().Length == 2);
                    // The new alarm takes number 2 from the stored collection, not 1.
                    Assert.Equal(2u, service.GetAlarmsSnapshot()[1].Number);

                    // Acknowledged while monitoring is off, the alarm stays acknowledged and is saved
                    // once monitoring is on again.
                    kit.Project.Settings = Monitoring(false);
                    loaded.Acknowledge();
                    kit.Project.Settings = Monitoring(true);
                    // The acknowledgement made while monitoring was off must survive switching it
                    // on again, so the reload keeps the in-memory change instead of replacing it
                    // from the file.
                    Assert.True(service.GetAlarmsSnapshot()[0].IsAcknowledged);
                    var path = Path.Combine(kit.Project.DataDirectory, "AlarmList.xml");
                    WaitFor(() =>
                    {
                        // Same shared read as StoredAlarms, but on this kit's data directory
                        // rather than m_kit's.
                        using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                        {
                            var stored = XDocument.Load(stream).Root.Elements("Alarm").ToArray();
                            return stored.Length == 2 && stored[0].Element("IsAcknowledged").Value == "True";
                        }
                    });
                }
                finally
                {
                    // This service is not m_service, so Dispose would not dispose it; the
                    // constructor's service is still disposed there.
                    service.Dispose();
                }
            }
        }

        /// <summary>
        /// Only the alarm monitoring flag varies; every other setting is passed as a fixed value.
        /// </summary>
        private static IProjectSettings Monitoring(bool enabled) => new ProjectSettingsFactory().Create("public", false, DateTime.Today, TimeSpan.FromDays(1), false,
            new FirmwareUpgradeSettings(1, TimeSpan.Zero), false, 60m, new AlarmMonitoringSettings { Enabled = enabled }, false, new SyslogSettings());

        [Theory]
        [InlineData(LinkDown, LinkUp, typeof(LinkDownAlarm))]
        [InlineData(RingDown, RingUp, typeof(FrntRingDownAlarm))]
        public void DownTrapRaisesOneAlarmAndUpTrapClearsIt(string downOid, string upOid, Type alarmType)
        {
            // The same down trap twice and once from an address that is no device must still give
            // one alarm.
            SendTrap(downOid, m_device.IPAddress, 2);
            SendTrap(downOid, m_device.IPAddress, 2);
            SendTrap(downOid, IPAddress.Parse("10.0.0.99"), 2);
            WaitFor(() => m_service.GetAlarmsSnapshot().Length == 1);
            // WaitFor stops at the first alarm. The pause gives the duplicate and the unknown
            // sender's trap time to add a wrong second alarm before Assert.Single.
            Thread.Sleep(200);
            var alarm = Assert.Single(m_service.GetAlarmsSnapshot());
            Assert.IsType(alarmType, alarm);
            Assert.Equal(m_device.IPAddress, alarm.DeviceAddress);
            Assert.True(alarm.IsActive);
            // Only a link-down alarm carries a port: port 2 from SendTrap maps to Ports[1].
            if (alarm is LinkDownAlarm linkDown)
                Assert.Equal(m_device.Ports[1].PortId, linkDown.PortId);

            SendTrap(upOid, m_device.IPAddress, 2);
            // The up trap must clear the existing alarm in place and add no entry of its own.
            WaitFor(() => !alarm.IsActive);
            Assert.Single(m_service.GetAlarmsSnapshot());
        }

        [Fact]
        public void SerializerRoundTripsEachAlarmKind()
        {
            var portId = new LldpPortId(LldpPortIdType.LocallyAssigned, "p7");
            var time = new DateTime(2024, 5, 6, 7, 8, 9);
            var linkDown = new LinkDownAlarm(portId, time, IPAddress.Parse("10.0.0.7"), "sw7", "hall", "7");
            linkDown.Deactivate(time.AddMinutes(5));
            // A null hostname is included on purpose, so the round trip also covers a missing
            // value.
            var snmp = new SnmpAccessibilityAlarm(time, IPAddress.Parse("10.0.0.8"), null, "roof");
            snmp.Acknowledge();
            var ring = new FrntRingDownAlarm(time, IPAddress.Parse("10.0.0.9"), "sw9", "", new[] { portId });
            // The next number given is 4, one past the three numbers assigned below, and it must
            // come back as is.
            var alarms = new AlarmCollection(4, new IAlarm[] { linkDown, snmp, ring });
            for (var i = 0; i < 3; i++)
                alarms.Entries[i].Number = (uint)i + 1;

            var serializer = new AlarmsSerializer(new FileSystemService(), new XmlIo());
            serializer.StoreAlarms(m_kit.Project, alarms);
            var loaded = serializer.LoadAlarms(m_kit.Project);

            Assert.Equal(4u, loaded.NextNumber);
            // The entries must come back in the same order and as the same concrete types; the Zip
            // below relies on that order.
            Assert.Equal(alarms.Entries.Select(a => a.GetType()), loaded.Entries.Select(a => a.GetType()));
            foreach (var (original, copy) in alarms.Entries.Zip(loaded.Entries, (a, b) => (a, b)))
            {
                Assert.Equal(original.Number, copy.Number);
                Assert.Equal(original.TimestampUtc, copy.TimestampUtc);
                Assert.Equal(original.DeviceAddress, copy.DeviceAddress);
                Assert.Equal(original.Hostname, copy.Hostname);
                Assert.Equal(original.Location, copy.Location);
                Assert.Equal(original.Label, copy.Label);
                Assert.Equal(original.IsActive, copy.IsActive);
                Assert.Equal(original.IsAcknowledged, copy.IsAcknowledged);
                Assert.Equal(original.Duration, copy.Duration);
            }
            Assert.Equal(portId, ((LinkDownAlarm)loaded.Entries[0]).PortId);
            Assert.Equal(new[] { portId }, ((FrntRingDownAlarm)loaded.Entries[2]).PossiblePortIds);
        }

        [Fact]
        public void AlarmListKeepsItsAlarmsWhenTheOpenProjectIsSetAgain()
        {
            var globalState = new GlobalState { CurrentlyOpenProject = m_kit.Project };
            // The view model is built on the same running service, so its list follows the alarms
            // the service raises.
            var alarmList = new DorroZa.Gui.ViewModels.BottomTabs.AlarmList.ViewModel(globalState, new GalaSoft.MvvmLight.Messaging.Messenger(),
                Gui.GuiKit.Unused<DorroZa.Gui.IDialogService>(), m_service, Gui.GuiKit.Unused<ICsvIo>(), new InlineUiThread(),
                new DorroZa.ApplicationServices.Filtering.FilteringModeService(globalState), Gui.GuiKit.Unused<IAlarmRepository>(), new TimeProvider());
            m_device.SNMPReachable = AccessibilityState.Inaccessible;
            WaitFor(() => alarmList.Alarms.Count == 1);

            // As StandardOperations.Open(IProject) sets it when given the project already open.
            globalState.CurrentlyOpenProject = m_kit.Project;

            Assert.Single(alarmList.Alarms);
        }

        [Theory]
        [InlineData("<Alarms Version=\"1.0\" />")]
        [InlineData("<AlarmList />")]
        [InlineData("<AlarmList Version=\"2.0\" />")]
        public void AnUnreadableAlarmListIsRefused(string content)
        {
            File.WriteAllText(AlarmListPath, content);

            Assert.Throws<IOException>(() => new AlarmsSerializer(new FileSystemService(), new XmlIo()).LoadAlarms(m_kit.Project));
        }

        /// <summary>
        /// No CLI here: only temperature and SNR traps would read thresholds over it.
        /// </summary>
        private sealed class NoCli : IInterpreterService
        {
            public void Execute(IDeviceReference deviceReference, CancellationToken cancellationToken, Func<DorroZa.Cli.ICommand> commandConstructor) => throw new NotSupportedException();
            public T Execute<T>(IDeviceReference deviceReference, CancellationToken cancellationToken, Func<DorroZa.Cli.ICommand<T>> commandConstructor) => throw new NotSupportedException();
            public void Execute(IDeviceReference deviceReference, CancellationToken cancellationToken, params Func<DorroZa.Cli.ICommand>[] commandConstructors) => throw new NotSupportedException();
            public T[] Execute<T>(IDeviceReference deviceReference, CancellationToken cancellationToken, Func<DorroZa.Cli.ICommand<T>>[] commandConstructors) => throw new NotSupportedException();
            public void InvalidateInterpreter(IDeviceReference deviceReference) { }
            public void Dispose() { }
        }
    }

    /// <summary>
    /// The trap list behind the trap tab, holding one entry at most.
    /// </summary>
    public class TrapDatabaseTests : IDisposable
    {
        private readonly AppKit m_kit = new AppKit();
        private readonly TempFolder m_folder = new TempFolder();
        private readonly TrapHost m_trapHost = new TrapHost();
        private readonly IVendorDeviceNode m_device;
        private readonly TrapDatabase m_database;

        /// <summary>
        /// With a retain count of 1 and one link-down trap sent here, every test starts with a full
        /// list of exactly one entry.
        /// </summary>
        public TrapDatabaseTests()
        {
            m_device = m_kit.AddDevice("10.0.0.1", "sw1");
            var settings = m_folder.Settings();
            settings.SnmpTrapItemRetainCount = 1;
            m_database = new TrapDatabase(m_trapHost, new InlineUiThread(), settings, new GlobalState { CurrentlyOpenProject = m_kit.Project },
                new SnmpTrapParser(), LogManager.GetLogger(typeof(TrapDatabaseTests)));
            SendLinkDown(m_device.IPAddress);
        }

        public void Dispose()
        {
            m_kit.Dispose();
            m_folder.Dispose();
        }

        /// <summary>
        /// The trap carries no varbinds; only its sender and trap OID matter to these tests.
        /// </summary>
        private void SendLinkDown(IPAddress from) => m_trapHost.Raise(from, new Oid("1.3.6.1.6.3.1.1.5.3"), new VbCollection());

        /// <summary>
        /// Copies the entries inside the database's lock, so the returned array stays fixed while
        /// later traps arrive.
        /// </summary>
        private TrapEntry[] Stored() => m_database.LockedQuery(entries => entries.ToArray());

        [Fact]
        public void A_trap_from_an_unknown_sender_leaves_the_full_list_as_it_was()
        {
            var stored = Stored().Single();

            SendLinkDown(IPAddress.Parse("10.0.0.99"));

            // The very same entry object stays: the unknown sender's trap neither joins the list
            // nor pushes the stored entry out.
            Assert.Same(stored, Stored().Single());
        }

        [Fact]
        public void A_trap_arriving_while_a_reader_enumerates_waits_for_the_reader()
        {
            var arriving = new Thread(() => SendLinkDown(m_device.IPAddress));

            var read = m_database.LockedQuery(entries =>
            {
                var seen = new List<TrapEntry>();
                foreach (var entry in entries)
                {
                    seen.Add(entry);
                    // The arriving thread starts while the reader is inside the lock, and the 300
                    // ms join gives it time to try adding its trap. The reader must still see only
                    // the one entry it began with.
                    arriving.Start();
                    arriving.Join(300);
                }
                return seen;
            });
            // Once the query returns, the trap is allowed to land. With room for one entry, it
            // replaces the original, hence NotSame below.
            arriving.Join();

            Assert.Single(read);
            Assert.NotSame(read[0], Stored().Single());
        }
    }
}
