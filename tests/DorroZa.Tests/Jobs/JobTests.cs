using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DorroZa.Commands;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.Security.Hardening.Management;
using DorroZa.Services.TaldeVik.Vlan;
using Port = DorroZa.Services.TaldeVik.Vlan.Port;
using Xunit;

namespace DorroZa.Tests.Jobs
{
    /// <summary>
    /// The jobs of ../shared/jobs.md run from the highest class Mono loads, joined as the
    /// simulation-mode ViewModelLocator joins them (JobKit), answered by the simulator loaded from
    /// "TaldeVik FRNT ring.xml".
    ///
    /// Jobs already tested elsewhere (no second test here):
    ///  3, 4 application settings save/load: DataAccess/AppSettingsServiceTests.
    ///  8-10 new/open/save project, 11 project password, 9 wrong password: DataAccess/ProjectServiceTests.
    ///  19, 59 CSV import/export of the device list: Services/CsvIoTests.
    ///  20-22 topology edits, links, deletes: Models/PhysicalNetworkTests; 25 logical layers: Models/LogicalNetworkTests.
    ///  26, 27 search and filter: ApplicationServices/SearchAndFilterTests.
    ///  28 export a simulator definition: Simulator/SimulatorTests.Exported_network_loads_back_with_its_devices_ports_and_links.
    ///  32, 33 reboot and factory reset: Cli/DeviceActionTests, Simulator/SimulatorTests.Factory_reset_command_...
    ///  31, 36, 37, 38, 39 backup, restore, stored backups, running configuration: Simulator/SimulatorTests,
    ///  Services/BackupServiceTests, Commands/ConfigurationCommandTests.
    ///  42 basic setup: Commands/DeviceCommandTests.Basic_setup_...; 43 CLI script: Commands/ConfigurationCommandTests.Cli_script_...
    ///  44 firmware upgrade order, retry, cancel: ApplicationServices/FirmwareUpgradeTests, Commands/DeviceCommandTests.Ftp_upgrade_...
    ///  45 SNMP agent settings: Cli/SnmpTests; 49 SHDSL ports: Cli/ShdslTests; 52 general settings: Cli/GeneralSettingsTests.
    ///  56 routing hardening: Commands/DeviceCommandTests.Routing_authentication_...; 58 802.1X write refusal: Commands/DeviceCommandTests.Refused_8021x_...
    ///  (the simulator's 802.1X SetSettings is a no-op and its reads are fixed, so there is no model to check here).
    ///  60 tech-support refusal: Commands/DeviceCommandTests.Refused_tech_support_...
    ///  62 alarms, 63 traps from a broken link: ApplicationServices/AlarmServiceTests, Simulator/SimulatorTests.Breaking_a_ring_link_...
    ///  64 syslog: ApplicationServices/SyslogServiceTests, Syslog/MessageParserTests.Server_delivers_..., Common/UdpReceiverTests (127.0.0.1).
    ///  66 live diagnostics: Diagnostics/ProcessorTests, Simulator/SimulatorTests.Simulated_diagnostics_...
    ///  68 reports: Reports/ReportTests; 69, 70 template files: DataAccess/ProjectTemplateServiceTests, Models/ProjectTemplateTests.
    ///  71-78 background controllers: Controllers/ControllerTests; 72 schedule: Services/SchedulingEngineTests.
    ///  12 project settings read by a job: Controllers/ControllerTests (ProjectSettingsFactory -> IProject.Settings -> backup schedule, SNMP refresh).
    ///
    /// Tested here: 14, 16, 17, 18, 23/61, 30, 35, 39, 40, 46, 47, 48, 50, 51, 53, 55, 60 (success), 65, 69 (export from
    /// the simulated devices, saved and read back; cancelled while downloading). Each family's harmless mistake:
    /// discovery and device details of a device that doesn't answer and a configuration write to one here; a wrong
    /// project/template password in DataAccess; refused writes and downloads in Commands; a lost connection in Cli/DeviceActionTests.
    ///
    /// Jobs with no test here, because they live only in the views or need Windows: 1, 2 (start-up
    /// switches and mode switch restart the WPF App), 5, 6 (About dialog, crash dump via Windows
    /// minidump), 7 (status bar/cancel dialog), 13, 15 (dialog state, attachment dialogs), 24 (clipart
    /// bitmaps), 29 (starts processes), 41 (device attachment dialogs), 57 (MAC filter scan: the
    /// simulator's FDB scan fails every 10th call by design and its filter read is empty), 67 (SHDSL
    /// reach calculator dialog). 34 (power-LED blink) has nothing to observe: the simulated HTTP
    /// session answers every GET with Bad Request and the loop only repeats it. In 48 the simulated
    /// port has no enabled state, so a disabled port cannot show in its model; speed and limits do.
    /// </summary>
    public class JobTests : System.IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets its own kit,
        /// network and simulator state.
        /// </summary>
        private readonly JobKit m_jobs = new JobKit();

        /// <summary>
        /// xUnit calls this after each test, releasing the kit built for that test.
        /// </summary>
        public void Dispose() => m_jobs.Dispose();

        [Fact]
        public void Job17_DiscoveryFindsTheDefinitionsDevices()
        {
            // Discover returns the model nodes in a fixed order, and the tests below index into it
            // and compare whole sequences against it.
            var nodes = m_jobs.Discover();

            // Assert.Equal over sequences compares element by element in order, so a change in
            // discovery order fails this test even if the same devices are found.
            Assert.Equal(new[] { "192.168.2.201", "192.168.2.202", "192.168.2.203" }, nodes.Select(n => n.IPAddress.ToString()));
            // One switch runs 4.x firmware and two run 5.x; the IPconfig scan test below relies on
            // that split.
            Assert.Equal(new[] { "4.16.0", "5.0.2", "5.4.0" }, nodes.Select(n => n.FirmwareVersion.ToString()));
        }

        [Fact]
        public void Job17_AnAddressThatDoesNotAnswerAddsNoDevice()
        {
            // A scan of this single address, which no simulated device answers, is awaited for at
            // most the kit's patience before the check.
            m_jobs.Get<DorroZa.ApplicationServices.Discovery.IService>()
                .ScanIcmp(m_jobs.Kit.Network, new[] { System.Net.IPAddress.Parse("192.168.2.250") }, CancellationToken.None).Wait(JobKit.Patience);

            // OfType<IDeviceNode> keeps only device nodes, so the check asserts that the scan
            // added no device at all.
            Assert.Empty(m_jobs.Kit.Network.Nodes.OfType<IDeviceNode>());
        }

        [Fact]
        public void Job18_SnmpRefreshReadsNamesPortsAndLinks()
        {
            var nodes = m_jobs.Discover();

            // Hostnames come back in the same order as the addresses above: .201 is redfox-1, .202
            // viper-1 and .203 wolverine-1.
            Assert.Equal(new[] { "redfox-1", "viper-1", "wolverine-1" }, nodes.Select(n => n.Hostname));
            // Every simulated switch reports four ports.
            Assert.All(nodes, n => Assert.Equal(4, n.Ports.Count));
            // nodes[0] is redfox-1, so this checks SNMP reachability on the first switch only.
            Assert.Equal(AccessibilityState.Accessible, nodes[0].SNMPReachable);
        }

        [Fact]
        public void Job50_AppliedVlanShowsInTheDevicesVlanTable()
        {
            m_jobs.Discover();
            var node = m_jobs.Node("redfox");
            var vlans = m_jobs.Get<DorroZa.ApplicationServices.Vlan.IService>();
            // The VLAN table is read from the device first so the new entry can be added to what
            // is already there.
            var current = vlans.GetConfiguration(node, CancellationToken.None).Result;
            // Index 1 is the second port, whose Id is 2 as the assertion below confirms.
            var port2 = current.AllPorts[1];
            // Every port sits in exactly one list: port 2 tagged, none untagged, the rest
            // unconfigured.
            var added = new Configuration { Name = "vlan10", Vid = 10, TaggedPorts = new List<Port> { port2 }, UntaggedPorts = new List<Port>(), UnconfiguredPorts = current.AllPorts.Where(p => p != port2).ToList() };

            // The full list, the current VLANs followed by vlan10, is applied for the node, not
            // only the new entry.
            var results = vlans.ApplyConfigurations(new Dictionary<IVendorDeviceNode, IList<Configuration>> { { node, current.Configurations.Concat(new[] { added }).ToList() } }).Result;

            // The node missing from the results counts as a failure, and its OperationStatus is
            // shown as the assertion message.
            Assert.True(results.ContainsKey(node), node.OperationStatus);
            // This reads the simulator's device, not the model, so it proves the write reached the
            // device; Single also fails if VID 10 appears twice.
            var vlan10 = m_jobs.Device("redfox").Vlans.Single(v => v.Vid == 10);
            Assert.Equal(new[] { 2 }, vlan10.PortConfigurations.Select(pc => pc.Port.Id));
            // The device stores the mode it received, so a tagged port in the applied
            // configuration must read back as tagged.
            Assert.Equal(DorroZa.Simulator.Models.VlanPortConfiguration.PortMode.Tagged, vlan10.PortConfigurations.Single().Mode);
        }

        [Fact]
        public void Job46_FrntRingPortsAppliedReachTheDevice()
        {
            m_jobs.Discover();
            var frnt = m_jobs.Get<DorroZa.ApplicationServices.Frnt.IService>();
            var node = m_jobs.Node("wolverine");
            // Wolverine is a ring member in the simulated definition; its current M and N ports
            // are read here.
            var status = frnt.GetStatus(node, CancellationToken.None).Result;
            Assert.Equal(FrntMode.Member, status.Configuration.Mode);
            // Swapping the two names gives a change the device must record to pass the check
            // below.
            var swapped = new DorroZa.Services.TaldeVik.Frnt.Configuration { Mode = FrntMode.Member, PortMName = status.Configuration.PortNName, PortNName = status.Configuration.PortMName };

            // Wait returns false if the apply has not finished within the patience, which fails
            // the test.
            Assert.True(frnt.ApplyConfigurations(m_jobs.Kit.Network, new Dictionary<IVendorDeviceNode, DorroZa.Services.TaldeVik.Frnt.Configuration> { { node, swapped } }).Wait(JobKit.Patience));

            var device = m_jobs.Device("wolverine");
            // After the swap M is port 4 and N is port 3, so before the apply M was 3 and N was 4.
            Assert.Equal(new[] { 4, 3 }, new[] { device.Frnt.PortM.Id, device.Frnt.PortN.Id });
        }

        [Fact]
        public void Job46_FrntAppliedToADeviceThatDoesNotAnswerFaultsTheReturnedTask()
        {
            // This node is in the model but no simulated device answers at its address.
            var gone = m_jobs.Kit.AddDevice("192.168.2.250");
            var ring = new DorroZa.Services.TaldeVik.Frnt.Configuration { Mode = FrntMode.Member };

            // The returned task is kept, not awaited, so its failure can be caught below.
            var applying = m_jobs.Get<DorroZa.ApplicationServices.Frnt.IService>()
                .ApplyConfigurations(m_jobs.Kit.Network, new Dictionary<IVendorDeviceNode, DorroZa.Services.TaldeVik.Frnt.Configuration> { { gone, ring } });

            // Wait wraps a task's fault in an AggregateException; the inner exception must be the
            // IOException from the device that never answered.
            Assert.IsType<System.IO.IOException>(Assert.Throws<System.AggregateException>(() => applying.Wait(JobKit.Patience)).InnerException);
        }

        [Fact]
        public void Job47_RstpAppliedSetsBridgePriorityAndPorts()
        {
            m_jobs.Discover();
            var rstp = m_jobs.Get<DorroZa.ApplicationServices.Rstp.IService>();
            var node = m_jobs.Node("viper");
            // The port list comes from the device's own RSTP status, so the name passed below is
            // one the device knows.
            var ports = rstp.GetStatus(node, CancellationToken.None).Result.AvailablePorts;
            // Only the second port is given, with bridge priority 4; the assertions show the
            // priority and that port's admin-edge flag reaching the device.
            var configuration = new DorroZa.Services.TaldeVik.Stp.Configuration
            {
                Enabled = true, BridgePriority = 4,
                Ports = new[] { new DorroZa.Services.TaldeVik.Stp.PortConfiguration(ports[1].Name, true, true) }
            };

            rstp.ApplyConfigurations(m_jobs.Kit.Network, new Dictionary<IVendorDeviceNode, DorroZa.Services.TaldeVik.Stp.Configuration> { { node, configuration } }).Wait(JobKit.Patience);

            var device = m_jobs.Device("viper");
            Assert.Equal(4, device.Rstp.BridgePriority);
            Assert.True(device.Ports[1].Rstp.AdminEdge);
        }

        [Fact]
        public void Job51_CpuLimitAppliedReachesTheDevice()
        {
            m_jobs.Discover();
            var node = m_jobs.Node("redfox");
            // Manual mode carries an explicit limit of 12 Mbit/s.
            var limit = new DorroZa.Services.TaldeVik.CPU.Configuration
            {
                CpuLimitMode = DorroZa.Services.TaldeVik.CPU.CpuLimitMode.Manual,
                CpuSpeedLimit = new DorroZa.Services.TaldeVik.CPU.CpuSpeedLimit { Unit = DorroZa.Services.TaldeVik.CPU.CpuSpeedLimitUnit.MegaBitsPerSecond, Speed = 12 }
            };

            m_jobs.Get<DorroZa.ApplicationServices.Cpu.IService>().ApplyConfigurations(new Dictionary<IVendorDeviceNode, DorroZa.Services.TaldeVik.CPU.Configuration> { { node, limit } }).Wait(JobKit.Patience);

            var device = m_jobs.Device("redfox");
            // The service reports success through the node's OperationStatus text.
            Assert.Equal("CPU limit configuration written.", node.OperationStatus);
            // Values are boxed into object arrays, and a boxed int never equals a boxed uint, so
            // the expected speed must be written as 12u to match the device's uint.
            Assert.Equal(new object[] { DorroZa.Services.TaldeVik.CPU.CpuLimitMode.Manual, 12u }, new object[] { device.CpuLimit.Mode, device.CpuLimit.Speed });
        }

        [Fact]
        public void ConfigurationJobs_ADeviceThatDoesNotAnswerShowsTheFailure()
        {
            m_jobs.Discover();
            var gone = m_jobs.Kit.AddDevice("192.168.2.250");
            // Auto mode needs no speed, so the configuration stays minimal; the failure comes only
            // from the silent address.
            var limit = new DorroZa.Services.TaldeVik.CPU.Configuration { CpuLimitMode = DorroZa.Services.TaldeVik.CPU.CpuLimitMode.Auto };

            m_jobs.Get<DorroZa.ApplicationServices.Cpu.IService>().ApplyConfigurations(new Dictionary<IVendorDeviceNode, DorroZa.Services.TaldeVik.CPU.Configuration> { { gone, limit } }).Wait(JobKit.Patience);

            // Only the start of the message is fixed, which leaves the rest of the status free to
            // vary.
            Assert.StartsWith("Failed to write CPU limit configuration", gone.OperationStatus);
        }

        [Fact]
        public void Job53_AdminPasswordIsSetOnTheDevice()
        {
            m_jobs.Discover();
            var node = m_jobs.Node("viper");

            // SetPasswords reports the outcome as a single bool, true here.
            Assert.True(m_jobs.Get<DorroZa.ApplicationServices.Password.IService>()
                .SetPasswords(new[] { new DorroZa.ApplicationServices.Password.DevicePassword(node, "s3cret-Pass") }).Result);

            // The new password is read from the simulated device itself.
            Assert.Equal("s3cret-Pass", m_jobs.Device("viper").AdminPassword);
        }

        [Fact]
        public void Job55_HardeningScanFindsTheDefaultsAndApplyingThePolicyRemovesThem()
        {
            m_jobs.Discover();
            var hardening = m_jobs.Get<DorroZa.ApplicationServices.Security.Vulnerabilities.IService>();
            var node = m_jobs.Node("redfox");
            // One node is scanned, so exactly one result comes back and is cast to the
            // device-level type to reach its items.
            var found = (DeviceVulnerability)hardening.ScanVulnerabilities(new[] { node }, CancellationToken.None).Result.Single();
            // Before the policy the device still has its default password.
            Assert.Contains(Vulnerability.DefaultPassword, found.Items);

            // The policy sets a new admin password and lists HTTP and Telnet among the insecure
            // protocols.
            hardening.SetManagementPolicies(new Dictionary<IVendorDeviceNode, DorroZa.Commands.ManagementPolicy>
            {
                { node, new DorroZa.Commands.ManagementPolicy(true, "n3w-Admin", new[] { DorroZa.Services.TaldeVik.Security.InsecureProtocol.Http, DorroZa.Services.TaldeVik.Security.InsecureProtocol.Telnet }) }
            }).Wait(JobKit.Patience);

            // Scanning again after the policy shows whether the findings are gone.
            var rescanned = (DeviceVulnerability)hardening.ScanVulnerabilities(new[] { node }, CancellationToken.None).Result.Single();
            Assert.DoesNotContain(Vulnerability.DefaultPassword, rescanned.Items);
            Assert.DoesNotContain(Vulnerability.Http, rescanned.Items);
            // The password from the policy is the one now on the device.
            Assert.Equal("n3w-Admin", m_jobs.Device("redfox").AdminPassword);
        }

        [Fact]
        public void Job65_ReloadBringsBackTheDefinitionAndResetLeavesVlan1()
        {
            // These tests need no discovery: they act on the simulator directly.
            var simulator = m_jobs.Simulator;
            var redfox = m_jobs.Device("redfox");
            // The hostname is changed only on the simulated device, so a reload must undo it.
            redfox.Hostname = "changed";

            // Reload rebuilds the devices from the definition, which brings back the defined
            // hostname.
            simulator.ReloadNetwork();
            Assert.Equal("redfox-1", m_jobs.Device("redfox").Hostname);

            // After a factory reset no device keeps a ring configuration and each has only VLAN 1.
            simulator.FactoryResetNetwork();
            Assert.All(simulator.Topology.Devices, d => Assert.Null(d.Frnt));
            Assert.All(simulator.Topology.Devices, d => Assert.Equal(1u, d.Vlans.Single().Vid));
        }

        [Fact]
        public void Job14_UndoAndRedoOfADeletedDevice()
        {
            m_jobs.Discover();
            var network = m_jobs.Kit.Network;
            var viper = m_jobs.Node("viper");
            // Links are copied to an array before any is removed, since removing them changes what
            // ConnectionsFor returns.
            var links = network.ConnectionsFor(viper).ToArray();
            // Linked ports are captured now, while their connections still exist, to check they
            // come back after undo.
            var linkedPorts = viper.Ports.Where(p => p.PortConnection != null).ToArray();
            // Without links the test would pass without undoing any link.
            Assert.NotEmpty(linkedPorts);
            var actions = new ActionManager();
            // As DeviceContextMenuViewModel deletes it: each link through its RemoveConnectionAction, then
            // RemoveNode, for which the topology view model registers a DeleteDeviceAction.
            foreach (var link in links)
            {
                var remove = new DorroZa.Gui.ViewModels.PhysicalNetwork.RemoveConnectionAction(network, link);
                // Each removal is performed through Redo and then registered, so undo finds it
                // already done.
                remove.Redo();
                actions.Register(remove);
            }
            // The node is removed directly and its action registered last, so it sits on top of
            // the undo stack.
            network.RemoveNode(viper);
            actions.Register(new DorroZa.Gui.ViewModels.DeleteDeviceAction(network, new[] { viper }));

            // The first undo reverts only the last registered action: the device comes back
            // without its links.
            actions.Undo();
            Assert.Contains(viper, network.Nodes);
            Assert.True(actions.CanRedo);
            // One further undo per link reverts the link removals.
            foreach (var link in links)
                actions.Undo();
            Assert.All(links, l => Assert.Contains(l, network.Connections));
            Assert.All(linkedPorts, p => Assert.NotNull(p.PortConnection));
            // Nothing is left to undo, so the stack held exactly one action per link plus the
            // device deletion.
            Assert.False(actions.CanUndo);

            // Redo replays in registration order: the links go first, then the device.
            foreach (var link in links)
                actions.Redo();
            Assert.All(links, l => Assert.DoesNotContain(l, network.Connections));
            actions.Redo();
            Assert.DoesNotContain(viper, network.Nodes);
            // Everything is redone, so undo is possible again and redo has nothing left.
            Assert.Equal(new[] { true, false }, new[] { actions.CanUndo, actions.CanRedo });
        }

        [Fact]
        public void Job14_UndoAndRedoOfConnectingTwoPorts()
        {
            m_jobs.Discover();
            var network = m_jobs.Kit.Network;
            // The first free port on each switch, so neither side had a previous peer.
            var source = m_jobs.Node("viper").Ports.First(p => p.PortConnection == null);
            var target = m_jobs.Node("wolverine").Ports.First(p => p.PortConnection == null);
            var actions = new ActionManager();
            // As DeviceContextMenuViewModel connects two free ports; the topology view model registers nothing for it.
            network.SetPortConnection(true, source, target);
            actions.Register(new DorroZa.Gui.ViewModels.SetPortConnectionAction(network, source, target, null, null));

            // Undo removes the new link, leaving the source port unconnected.
            actions.Undo();
            Assert.Null(source.PortConnection);
            actions.Redo();
            // After redo both ports point to one shared connection object.
            Assert.Same(source.PortConnection, target.PortConnection);
            actions.Undo();
            // The second undo empties both ports and the undo stack, since redo had moved the
            // single action back onto it.
            Assert.Equal(new object[] { null, null, false }, new object[] { source.PortConnection, target.PortConnection, actions.CanUndo });
        }

        [Fact]
        public void Job14_UndoOfConnectingTwoAlreadyLinkedPortsKeepsTheirLink()
        {
            m_jobs.Discover();
            var network = m_jobs.Kit.Network;
            // The source is a port that is already linked, and the target is its current peer.
            var source = m_jobs.Node("viper").Ports.First(p => p.PortConnection != null);
            var target = source.PortConnection.OtherPort(source);
            var actions = new ActionManager();
            // As DeviceContextMenuViewModel does it: the former peers are read before SetPortConnection.
            var sourcePrevious = source.PortConnection?.OtherPort(source);
            var targetPrevious = target.PortConnection?.OtherPort(target);
            network.SetPortConnection(true, source, target);
            actions.Register(new DorroZa.Gui.ViewModels.SetPortConnectionAction(network, source, target, sourcePrevious, targetPrevious));

            // Undo restores each port to its previous peer, which is the same pair.
            actions.Undo();

            // The link survives the undo, still shared by both ports.
            Assert.NotNull(source.PortConnection);
            Assert.Same(source.PortConnection, target.PortConnection);
        }

        [Fact]
        public void Job16_TheChosenLocalAdapterIsTheOneTheIpConfigScanUses()
        {
            // Single fails unless the simulated machine exposes exactly one local interface.
            var adapter = m_jobs.Get<ILocalInterface>().Enumerate()
                .Select(i => new NetworkAdapter(i.Addresses, i.Name, i.AdapterDescription, i.Mac)).Single();
            // The first CIDR address of that adapter becomes the chosen interface.
            var selection = new DorroZa.Services.LocalInterfaceSelection { CurrentInterfaceAddress = adapter.CidrAddresses.First() };

            // The IPconfig scan starts from the chosen interface address.
            m_jobs.Get<DorroZa.ApplicationServices.Discovery.IService>()
                .ScanIpConfig(m_jobs.Kit.Network, selection.CurrentInterfaceAddress, CancellationToken.None).Wait(JobKit.Patience);

            // The chosen address is the simulated PC's own address on the ring subnet.
            Assert.Equal("192.168.2.100", selection.CurrentInterfaceAddress.IpAddress.ToString());
            // Only the 4.x switch answers IPconfig; the 5.x ones stay silent.
            Assert.Equal("192.168.2.201", m_jobs.Kit.Network.Nodes.OfType<IVendorDeviceNode>().Single().IPAddress.ToString());
        }

        [Fact]
        public void Job30_CopiedStoredConfigurationIsListedForTheTargetDevice()
        {
            m_jobs.Discover();
            var references = m_jobs.Get<IDeviceReferenceFactory>();
            var backups = m_jobs.Get<DorroZa.Services.Backup.IService>();
            // Backup returns the stored file for viper's configuration.
            var stored = backups.Backup(references.Create(m_jobs.Node("viper")), CancellationToken.None).Result;
            var target = references.Create(m_jobs.Node("wolverine"));

            // Copy stores viper's backup under wolverine.
            backups.Copy(target, stored);

            // Single holds only because wolverine had no stored configuration before the copy.
            var copied = backups.Enumerate(target).Single();
            // The copied file has the same bytes as the source file.
            Assert.Equal(System.IO.File.ReadAllBytes(stored.File), System.IO.File.ReadAllBytes(copied.File));
        }

        [Fact]
        public void Job39_ComparingTwoStoredConfigurationsShowsTheirUnifiedDiff()
        {
            m_jobs.Discover();
            var references = m_jobs.Get<IDeviceReferenceFactory>();
            var backups = m_jobs.Get<DorroZa.Services.Backup.IService>();
            // Two backups from different devices give files that differ at least in the hostname.
            var viper = backups.Backup(references.Create(m_jobs.Node("viper")), CancellationToken.None).Result;
            var wolverine = backups.Backup(references.Create(m_jobs.Node("wolverine")), CancellationToken.None).Result;
            var differ = m_jobs.Get<DorroZa.ApplicationServices.IDiffer>();
            string shown = null;
            // The handler keeps only the diff text and ignores the second argument.
            differ.RequestShowDiffContent += (content, whenDisposed) => shown = content;

            // As ConfigManager's Compare passes its two selected files.
            differ.Show(wolverine.File, viper.File);

            // The diff text is split on the platform line ending; StringSplitOptions.None keeps
            // empty lines.
            var lines = shown.Split(new[] { System.Environment.NewLine }, System.StringSplitOptions.None);
            // The second file passed to Show is the old side (---) and the first is the new side
            // (+++).
            Assert.Equal(new[] { "--- " + viper.File, "+++ " + wolverine.File }, lines.Take(2));
            // Lines only in viper's file start with a minus, lines only in wolverine's with a
            // plus.
            Assert.Contains("-system hostname viper-1", lines);
            Assert.Contains("+system hostname wolverine-1", lines);
        }

        [Fact]
        public void Job35_DeviceDetailsRefreshShowsWhatChangedOnTheDevice()
        {
            m_jobs.Discover();
            var node = m_jobs.Node("redfox");
            // The location changes on the device after discovery, so only a details refresh can
            // bring it into the model.
            m_jobs.Device("redfox").Location = "Cabinet Z";

            // The command factory builds the details refresh and the command runner runs it
            // against the node.
            m_jobs.Get<ICommandRunnerService>().RunCommand(node, m_jobs.Get<IUpdateDetailsCommandFactory>().Create(node, CancellationToken.None)).Wait(JobKit.Patience);

            // The refresh also reads the serial number the simulator assigns.
            Assert.Equal(new[] { "Cabinet Z", "SIM-0101" }, new[] { node.Location, node.SerialNumber });
        }

        [Fact]
        public void Job35_DetailsOfADeviceThatDoesNotAnswerMarkItUnreachable()
        {
            m_jobs.Discover();
            var gone = m_jobs.Kit.AddDevice("192.168.2.250");

            m_jobs.Get<ICommandRunnerService>().RunCommand(gone, m_jobs.Get<IUpdateDetailsCommandFactory>().Create(gone, CancellationToken.None)).Wait(JobKit.Patience);

            // A details refresh that gets no answer marks SNMP as inaccessible rather than
            // throwing.
            Assert.Equal(AccessibilityState.Inaccessible, gone.SNMPReachable);
        }

        [Fact]
        public void Job23_61_CommunicationSummaryShowsTheRingPortStates()
        {
            m_jobs.Discover();
            var node = m_jobs.Node("redfox");

            // The summary holds one entry per port.
            var summary = m_jobs.Get<ICommandRunnerService>().RunCommand(node,
                new GetCommunicationSummaryCommand(node, m_jobs.Get<DorroZa.Services.IDeviceQuery>(), CancellationToken.None)).Result;

            // Ordered by port id, ports 1 and 2 are disabled, port 3 is standby and port 4 is
            // operational.
            Assert.Equal(new[] { "Disabled", "Disabled", "Standby", "Operational" }, summary.OrderBy(s => s.PortId).Select(s => s.State));
        }

        [Fact]
        public void Job40_CommunicationDetailsFollowThePortsLink()
        {
            m_jobs.Discover();
            var node = m_jobs.Node("viper");
            var query = m_jobs.Get<DorroZa.Services.IDeviceQuery>();
            var runner = m_jobs.Get<ICommandRunnerService>();

            // The third port carries a ring link and the second has none.
            var linked = runner.RunCommand(node, new GetCommunicationDetailsCommand(node, node.Ports[2], query, CancellationToken.None)).Result;
            var unused = runner.RunCommand(node, new GetCommunicationDetailsCommand(node, node.Ports[1], query, CancellationToken.None)).Result;

            // The unicast count is boxed as int, so the expected 417 is written as a plain int.
            Assert.Equal(new object[] { "Up", 417 }, new object[] { linked.Link, linked.UnicastPacketsIn });
            // TotalBytesIn is a long, so zero must be written as 0L for the boxed comparison to
            // hold.
            Assert.Equal(new object[] { "Down", 0L }, new object[] { unused.Link, unused.TotalBytesIn });
        }

        [Fact]
        public void Job48_EthernetPortSpeedAndLimitReachTheDevice()
        {
            m_jobs.Discover();
            var ethernet = m_jobs.Get<DorroZa.ApplicationServices.Ports.Ethernet.IService>();
            var node = m_jobs.Node("wolverine");
            // The status is read before the change; the apply below does not alter it.
            var status = ethernet.GetStatus(node, CancellationToken.None).Result;
            // ElementAt(1) picks the second port in the status order.
            var port2 = status.Configuration.Ports.ElementAt(1);
            // The port keeps its name and type, with speed 10-full and an egress limit of 5
            // Mbit/s.
            var limited = new DorroZa.Services.TaldeVik.Eth.PortConfiguration(port2.PortName, "10-full", port2.Type, null,
                new DorroZa.Services.TaldeVik.Eth.PortSpeedLimit { Unit = DorroZa.Services.TaldeVik.Eth.PortSpeedLimitUnit.MegaBitsPerSecond, Speed = 5 }, null, true);

            // Only this one port is passed in the configuration.
            ethernet.ApplyConfigurations(new Dictionary<IVendorDeviceNode, DorroZa.Services.TaldeVik.Eth.Configuration>
                { { node, new DorroZa.Services.TaldeVik.Eth.Configuration { Ports = new[] { limited } } } }).Wait(JobKit.Patience);

            var port = m_jobs.Device("wolverine").Ports[1];
            // Success is again reported through OperationStatus.
            Assert.Equal("Eth configuration written.", node.OperationStatus);
            // 5u matches the device's uint speed in the boxed comparison.
            Assert.Equal(new object[] { "10-full", 5u }, new object[] { port.Speed, port.EgressLimit.Speed });
            // The status read before the apply shows the port's link down.
            Assert.False(status.PortStatuses[port2.PortName].IsLinkUp);
        }

        [Fact]
        public void Job60_TechSupportDownloadWritesTheDevicesArchive()
        {
            m_jobs.Discover();
            var node = m_jobs.Node("redfox");

            // The command writes the archive from the simulator's tech-support source into the
            // kit's folder.
            m_jobs.Get<ICommandRunnerService>().RunCommand(node, new TechSupportDownloadCommand(node, m_jobs.Simulator.DeviceTechSupport,
                m_jobs.Get<log4net.ILog>(), m_jobs.Folder, CancellationToken.None)).Wait(JobKit.Patience);

            Assert.Equal("Download completed", node.OperationStatus);
            // The file name starts with the device's location and hostname; Single requires
            // exactly one match.
            var archive = System.IO.Directory.GetFiles(m_jobs.Folder, "Cabinet A_redfox-1_*.tar.gz").Single();
            // The first two bytes are the gzip header, matching the .tar.gz name.
            Assert.Equal(new byte[] { 0x1f, 0x8b }, System.IO.File.ReadAllBytes(archive).Take(2));
        }

        [Fact]
        public void Job69_ExportedTemplateKeepsEachDevicesRunningConfiguration()
        {
            m_jobs.Discover();
            // The PC, as a scan of its own address adds it, and its link, as the SelfLinkController (DorroZa.Controllers) adds it.
            m_jobs.Kit.LinkPc(m_jobs.Kit.AddPc(), m_jobs.Node("redfox"), 1);
            var config = m_jobs.Simulator.ConfigService;
            // The export uses the simulator's configuration service, so the templates hold real
            // running configurations.
            var export = new DorroZa.ApplicationServices.ProjectTemplates.Export.Service(m_jobs.Kit.Vendor, config, m_jobs.Get<IDeviceReferenceFactory>());
            // A blank screenshot is passed because the export expects an image.
            var template = export.MakeTemplateAsync(m_jobs.Kit.Project, new JobKit.BlankScreenShot(), CancellationToken.None).Result;
            var xml = new XmlSerializationService();
            // Saving and loading go through the same serializer, password layer and file system as
            // the program.
            var templates = new DorroZa.DataAccess.ProjectTemplates.Service(new DorroZa.DataAccess.ProjectTemplates.IoService(new DorroZa.DataAccess.ProjectTemplates.PasswordProtectionService(xml), new FileSystemService(), xml));
            var path = System.IO.Path.Combine(m_jobs.Folder, "ring.template");

            // Saved with no password, so the load below also passes none.
            templates.Save(path, template, null);

            // Templates are keyed by device IP address, with the configuration bytes as values.
            var saved = templates.Load(path, null).Graph.Vertices.ToDictionary(d => d.IPAddress.ToString(), d => d.ConfigurationFileContents);
            // Three entries, matching the three simulated switches.
            Assert.Equal(3, saved.Count);
            var redfox = m_jobs.Node("redfox");
            // The template holds exactly the running configuration read from redfox.
            Assert.Equal(config.GetRunningConfigurationAsync(m_jobs.Get<IDeviceReferenceFactory>().Create(redfox), CancellationToken.None).Result, saved[redfox.IPAddress.ToString()]);
        }

        [Fact]
        public void Job69_ExportCancelledWhileConfigurationsDownloadReadsAsCancelled()
        {
            m_jobs.Discover();
            m_jobs.Kit.LinkPc(m_jobs.Kit.AddPc(), m_jobs.Node("redfox"), 1);
            // Downloads from this service never finish unless cancelled.
            var downloads = new PendingConfigurations();
            var export = new DorroZa.ApplicationServices.ProjectTemplates.Export.Service(m_jobs.Kit.Vendor, downloads, m_jobs.Get<IDeviceReferenceFactory>());

            using (var cancel = new CancellationTokenSource())
            {
                // The export starts with the token and is left running.
                var exporting = export.MakeTemplateAsync(m_jobs.Kit.Project, new JobKit.BlankScreenShot(), cancel.Token);
                // Waiting for Asked makes sure the export is already inside a download before the
                // cancel.
                Assert.True(downloads.Asked.Wait(JobKit.Patience));
                // The cancel runs the registered callback, which cancels the pending download.
                cancel.Cancel();

                // Waiting on a cancelled task throws an AggregateException.
                Assert.Throws<System.AggregateException>(() => exporting.Wait(JobKit.Patience));
                // The task ends cancelled rather than faulted.
                Assert.True(exporting.IsCanceled);
            }
        }

        /// <summary>
        /// Running configurations still downloading when asked for: each ends only when its token
        /// is cancelled.
        /// </summary>
        private sealed class PendingConfigurations : DorroZa.Services.Config.IService
        {
            /// <summary>
            /// Set on the first download request and left set for later ones.
            /// </summary>
            public ManualResetEventSlim Asked { get; } = new ManualResetEventSlim();

            public System.Threading.Tasks.Task<byte[]> GetRunningConfigurationAsync(DorroZa.Services.IDeviceReference deviceReference, CancellationToken cancellationToken)
            {
                // The task completes only through cancellation; nothing sets a result.
                var download = new System.Threading.Tasks.TaskCompletionSource<byte[]>();
                // If the token is already cancelled, the callback runs at once and the task is
                // returned cancelled.
                cancellationToken.Register(() => download.TrySetCanceled());
                // Asked is set after registering, so a cancel that follows it always finds the
                // registration in place.
                Asked.Set();
                return download.Task;
            }

            /// <summary>
            /// The export only reads configurations, so writing one throws.
            /// </summary>
            public System.Threading.Tasks.Task SetRunningConfigurationAsync(DorroZa.Services.IDeviceReference deviceReference, byte[] configurationFileContents, CancellationToken canncellationToken) => throw new System.NotSupportedException();
        }
    }
}
