/*
 * Loads network definitions into the simulator and drives product services against it: discovery
 * scans, configuration backup and restore, device commands, MAC filter scans, traps, diagnostics,
 * and export of a scanned network back into a definition. Each test builds its own simulator from
 * a definition file copied next to the test binaries, or from an exported file, so no simulated
 * state carries over between tests. Services under test are wired to simulator parts such as its
 * config service, interpreter factory or diagnostics engine, while stub classes supply
 * collaborators the tests do not exercise. A temporary folder per test instance holds backups and
 * written files and is removed on dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Commands;
using DorroZa.Common;
using DorroZa.Diagnostics;
using DorroZa.Diagnostics.Descriptors;
using DorroZa.Diagnostics.Probes.Snmp;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.Backup;
using DorroZa.Services.TaldeVik.Fdb;
using DorroZa.Simulator;
using DorroZa.Simulator.Models;
using DorroZa.Tests.Models;
using DorroZa.Tests.Services;
using DorroZa.Vendor;
using log4net;
using SnmpSharpNet;
using VendorBranding;
using Xunit;
using Version = DorroZa.Common.Version;

namespace DorroZa.Tests.Simulator
{
    public class SimulatorTests : IDisposable
    {
        private static readonly IVendor s_vendor = new Branding();
        /// <summary>
        /// One folder per test instance, holding backups, bad configurations and exported files;
        /// deleted in Dispose.
        /// </summary>
        private readonly TempFolder m_folder = new TempFolder();

        public void Dispose() => m_folder.Dispose();

        private static SimulatorApplication Load(string definition) =>
            new SimulatorApplication(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Simulator Definitions", definition), s_vendor, new TimeProvider());

        /// <summary>
        /// Uses only the device's first interface, which is also the address commands and traps are
        /// checked against.
        /// </summary>
        private static IPAddress AddressOf(SimulatorApplication simulator, string deviceId) =>
            simulator.Topology.Devices.Single(d => d.Id == deviceId).Interfaces.First().Address.IpAddress;

        [Theory]
        [InlineData("TaldeVik FRNT ring.xml", 3, 1, 2)]
        [InlineData("Mixed vendors.xml", 4, 1, 0)]
        [InlineData("SHDSL line.xml", 2, 2, 0)]
        public void Shipped_definition_answers_discovery_for_its_devices(string definition, int devices, int ipConfigDevices, int mdnsDevices)
        {
            var simulator = Load(definition);
            var pc = simulator.Topology.DorroZaHost.Interfaces.Single().Address;
            // Builds x.y.z.1 to x.y.z.254 from the first three bytes of the PC network address;
            // this scan therefore covers a /24 network.
            var subnet = Enumerable.Range(1, 254).Select(i => new IPAddress(pc.NetworkAddress.IpAddress.GetAddressBytes().Take(3).Concat(new[] { (byte)i }).ToArray()));

            // Expects one answer beyond the simulated devices themselves.
            Assert.Equal(devices + 1, simulator.DeviceScanner.IcmpScan(subnet).Count());
            Assert.Equal(ipConfigDevices, simulator.DeviceScanner.IpConfigScan(pc.IpAddress).Count());
            Assert.Equal(mdnsDevices, simulator.SdMdnsDeviceScanner.ScanAsync(CancellationToken.None).Result.Count());
            // Each loaded device already has the PC address as its first trap host, which the trap
            // tests rely on.
            Assert.All(simulator.Topology.Devices, d => Assert.Equal(pc.IpAddress, d.Snmp.TrapHost1));
        }

        [Fact]
        public void Backup_holds_the_device_settings_and_restoring_it_brings_them_back()
        {
            var simulator = Load("TaldeVik FRNT ring.xml");
            var backups = BackupService(simulator);
            var reference = Reference(simulator, "redfox");
            var device = simulator.Topology.Devices.Single(d => d.Id == "redfox");

            // The backup file must hold the device's configuration lines plus a marker line
            // carrying the reference IP address.
            var backup = backups.Backup(reference, CancellationToken.None).Result;
            var text = File.ReadAllText(backup.File);
            Assert.Contains("system hostname redfox-1", text);
            Assert.Contains("#>>>IP: " + reference.IpAddress, text);

            // Settings are changed inside a write transaction; restore must then bring back
            // hostname, FRNT ring mode and ports 3 and 4, trap host, and the VLAN.
            using (simulator.BeginWriteTransaction())
            {
                device.Hostname = "renamed";
                device.Frnt = null;
                device.Snmp = null;
                // The replacement VLAN keeps the interface but lists no ports, so the last
                // assertion proves restore put every port back into it.
                device.Vlans[0] = new DorroZa.Simulator.Models.Vlan(1, device.Vlans[0].Interface, new VlanPortConfiguration[0]);
            }

            Assert.Equal(ResultCodes.Success, backups.Restore(reference, backup));
            Assert.Equal("redfox-1", device.Hostname);
            Assert.Equal(FrntMode.FocalPoint, device.Frnt.Mode);
            Assert.Equal(new[] { 3, 4 }, new[] { device.Frnt.PortM.Id, device.Frnt.PortN.Id });
            Assert.Equal(simulator.Topology.DorroZaHost.Interfaces.Single().Address.IpAddress, device.Snmp.TrapHost1);
            Assert.Equal(device.Ports, device.Vlans.Single().PortConfigurations.Select(pc => pc.Port));
        }

        [Fact]
        public void A_configuration_with_an_unknown_line_is_refused_and_changes_nothing()
        {
            var simulator = Load("TaldeVik FRNT ring.xml");
            var file = Path.Combine(m_folder.Path, "bad.cfg");
            // The first line is valid and the second is not; the hostname staying redfox-1 shows
            // that a refused file applies none of its lines, not even those before the bad one.
            File.WriteAllText(file, "system hostname other\nno such setting\n");

            Assert.Equal(ResultCodes.Failed, BackupService(simulator).Restore(Reference(simulator, "redfox"), new ConfigurationInfo { File = file }));
            Assert.Equal("redfox-1", simulator.Topology.Devices.Single(d => d.Id == "redfox").Hostname);
        }

        [Fact]
        public void Factory_reset_command_through_the_simulated_interpreter_resets_the_device()
        {
            var simulator = Load("TaldeVik FRNT ring.xml");
            var device = simulator.Topology.Devices.Single(d => d.Id == "viper");
            var kit = new ModelKit();
            // The model node only carries viper's address; the interpreter factory resolves that
            // address to the simulated device.
            var node = kit.Add(kit.VendorDevice(AddressOf(simulator, "viper").ToString()));

            var command = new FactoryResetDeviceCommand(node, simulator.InterpreterFactory, LogManager.GetLogger(typeof(SimulatorTests)), s_vendor);
            // Prepare is called before Execute, the order both command tests keep.
            command.Prepare();
            command.Execute(new NoProgress());

            Assert.Equal("Device has been factory reset", node.OperationStatus);
            Assert.Null(device.Frnt);
            var vlan = device.Vlans.Single();
            Assert.Equal(new CidrAddress("192.168.2.200/24"), vlan.Interface.Address);
            Assert.Equal(device.Ports, vlan.PortConfigurations.Select(pc => pc.Port));
        }

        [Fact]
        public void Reboot_of_an_address_no_simulated_device_owns_fails()
        {
            var simulator = Load("TaldeVik FRNT ring.xml");
            var kit = new ModelKit();
            // No device in this definition owns .250, so the simulator's lookup error is wrapped
            // into the reboot failure status.
            var node = kit.Add(kit.VendorDevice("192.168.2.250"));

            var command = new RebootDeviceCommand(node, simulator.InterpreterFactory, LogManager.GetLogger(typeof(SimulatorTests)), s_vendor);
            command.Prepare();
            command.Execute(new NoProgress());

            Assert.Equal("Reboot failure (No device with IP address 192.168.2.250 found.)", node.OperationStatus);
        }

        [Fact]
        public void Mac_filter_scan_collects_the_ports_of_a_simulated_switch()
        {
            using (var jobs = new DorroZa.Tests.Jobs.JobKit())
            {
                // Discovery has to run first so that the redfox node exists in the model before it
                // is scanned.
                jobs.Discover();
                var node = jobs.Node("redfox");
                var simulator = jobs.Simulator;
                var service = new DorroZa.ApplicationServices.Security.MacFilters.Service(jobs.Get<ICommandRunnerService>(), jobs.Get<ILog>(),
                    simulator.MacFilterApplicationService, jobs.Get<DorroZa.Models.Extensions.IDeviceReferenceFactory>(), jobs.Get<ITimeProvider>(),
                    simulator.ScanningService, simulator.PortsService, jobs.Get<DorroZa.ApplicationServices.IStatusReporter>(), jobs.Get<IThreadControl>());
                var swept = new CancellationTokenSource();
                DorroZa.ApplicationServices.Security.MacFilters.ScannedDevice scanned = null;

                // The callback may run more than once; once a scanned device reports as many ports
                // as the node, it cancels the token, which is what ends the scan.
                var scan = service.Scan(new[] { node }, null, d =>
                {
                    scanned = d;
                    if (d.Ports.Count == node.Ports.Count) swept.Cancel();
                }, swept.Token);

                // Result is read only after Wait succeeds, so a scan that outlasts Patience fails
                // the test instead of blocking it.
                Assert.True(scan.Wait(DorroZa.Tests.Jobs.JobKit.Patience) && scan.Result);
                // Modes in the node's port order, each looked up by port name.
                Assert.Equal(new[] { ConnectionMode.Access, ConnectionMode.NonConnected, ConnectionMode.Trunk, ConnectionMode.Trunk },
                    node.Ports.Select(p => scanned.Ports.Single(s => Equals(s.PortName, p.Name)).ConnectionMode).ToArray());
            }
        }

        [Fact]
        public void Breaking_a_ring_link_raises_link_and_ring_down_traps_from_ends_that_report_to_the_pc()
        {
            var simulator = Load("TaldeVik FRNT ring.xml");
            var traps = new List<string>();
            simulator.SnmpTrapHost.TrapEvent += (time, source, oid, values) => traps.Add($"{source} {oid}");
            // The one connection whose left end is redfox; the expected trap sources show its
            // right end is viper.
            var link = simulator.Topology.PhysicalNetwork.Connections.Single(c => c.LeftDevice.Id == "redfox");
            string redfox = AddressOf(simulator, "redfox").ToString(), viper = AddressOf(simulator, "viper").ToString();

            simulator.LinkBreakerOrchestrator.BreakLink(link);

            Assert.False(link.Up);
            // Both ends report link down first, then both report ring down, left end before right
            // end each time.
            Assert.Equal(new[]
            {
                $"{redfox} 1.3.6.1.6.3.1.1.5.3", $"{viper} 1.3.6.1.6.3.1.1.5.3",
                $"{redfox} 1.3.6.1.4.1.16177.2.1.6.2.0.2", $"{viper} 1.3.6.1.4.1.16177.2.1.6.2.0.2"
            }, traps);

            traps.Clear();
            // With the right end's trap host cleared, only redfox reports the mend: link up, then
            // ring up.
            link.RightDevice.Snmp.TrapHost1 = null;
            simulator.LinkBreakerOrchestrator.MendLink(link);

            Assert.True(link.Up);
            Assert.Equal(new[] { $"{redfox} 1.3.6.1.6.3.1.1.5.4", $"{redfox} 1.3.6.1.4.1.16177.2.1.6.2.0.1" }, traps);
        }

        [Fact]
        public void Temperature_traps_carry_the_reading_under_the_device_temperature_sensor()
        {
            var simulator = Load("TaldeVik FRNT ring.xml");
            var traps = new List<Tuple<Oid, VbCollection>>();
            simulator.SnmpTrapHost.TrapEvent += (time, source, oid, values) => traps.Add(Tuple.Create(oid, values));
            var device = simulator.Topology.Devices.Single(d => d.Id == "redfox");
            // The reading is set before sending because each trap carries the current value.
            device.CurrentTemperature = Device.HighTemperature;

            simulator.DeviceTemperatureTrapGenerator.SendTemperatureHighTrap(device.Interfaces.First());
            simulator.DeviceTemperatureTrapGenerator.SendTemperatureLowTrap(device.Interfaces.First());

            Assert.Equal(new[] { TrapId.TemperatureHigh, TrapId.TemperatureLow }, traps.Select(t => new SnmpTrapParser().Parse(t.Item1, t.Item2)).ToArray());
            // Each trap holds two varbinds under sensor index 1000: the reading and the text
            // "redfox", the device Id rather than its hostname redfox-1.
            Assert.All(traps, t => Assert.Equal(new[] { "1.3.6.1.2.1.99.1.1.1.4.1000 102", "1.3.6.1.2.1.47.1.1.1.1.7.1000 redfox" },
                t.Item2.Select(vb => $"{vb.Oid} {vb.Value}")));
        }

        [Fact]
        public void Exported_network_loads_back_with_its_devices_ports_and_links()
        {
            var kit = new ModelKit();
            var pc = kit.AddPc();
            // One switch below firmware 5.1.0 and one above, so the export handles both port
            // naming forms that Switch produces.
            var left = kit.Add(Switch(kit, "192.168.2.201", "00:11:B4:01:00:00", "4.16.0"));
            var right = kit.Add(Switch(kit, "192.168.2.202", "00:11:B4:02:00:00", "5.4.0"));
            // Port numbers here are 1-based, while the assertions index Ports from 0: port 2 is
            // Ports[1] and port 3 is Ports[2].
            kit.Link(left, 2, right, 3);
            kit.LinkPc(pc, left, 1);
            var host = new CidrAddress("192.168.2.100/24");
            var file = Path.Combine(m_folder.Path, "exported.xml");

            // The export is checked only by loading it back through SimulatorApplication, a full
            // round trip.
            new SimulatorExporter().Export(kit.Network, host,
                new[] { new InterfaceDescriptor { Name = "eth0", Addresses = new[] { host }, Mac = new MacAddress("00:07:7C:00:00:01") } }, file);
            var topology = new SimulatorApplication(file, s_vendor, new TimeProvider()).Topology;

            Assert.Equal(new[] { left.Hostname, right.Hostname }, topology.Devices.Select(d => d.Hostname));
            Assert.Equal(new[] { left.IPAddress, right.IPAddress }, topology.Devices.Select(d => d.Interfaces.Single().Address.IpAddress));
            Assert.Equal(left.Ports.Select(p => p.Name), topology.Devices[0].Ports.Select(p => p.PortName));
            Assert.Equal(right.Ports.Select(p => p.Name), topology.Devices[1].Ports.Select(p => p.PortName));
            var link = topology.PhysicalNetwork.Connections.Single();
            Assert.Equal(new object[] { left.Ports[1].Name, right.Ports[2].Name }, new object[] { link.LeftPort.PortName, link.RightPort.PortName });
            // The PC link on the left switch's port 1 comes back as the only PC connection.
            Assert.Equal(left.Ports[0].Name, topology.PhysicalNetwork.DorroZaConnections.Single().Port.PortName);
        }

        [Fact]
        public void Export_keeps_a_device_of_unknown_firmware_and_drops_the_links_of_a_device_without_chassis_id()
        {
            var kit = new ModelKit();
            var pc = kit.AddPc();
            var left = kit.Add(Switch(kit, "192.168.2.201", "00:11:B4:01:00:00", "4.16.0"));
            var unknownFirmware = kit.Add(Switch(kit, "192.168.2.202", "00:11:B4:02:00:00", "4.16.0"));
            // This device keeps its place in the export; its firmware comes back with an empty
            // string form.
            unknownFirmware.FirmwareVersion = null;
            var noChassis = kit.Add(Switch(kit, "192.168.2.203", "00:11:B4:03:00:00", "4.16.0"));
            // Without a chassis id, this device is absent from the loaded devices and its links
            // are dropped, including the PC link, so no PC connection remains.
            noChassis.ChassisId = null;
            kit.Link(left, 2, unknownFirmware, 3);
            kit.Link(left, 3, noChassis, 2);
            kit.LinkPc(pc, noChassis, 1);
            var host = new CidrAddress("192.168.2.100/24");
            var file = Path.Combine(m_folder.Path, "exported.xml");

            new SimulatorExporter().Export(kit.Network, host,
                new[] { new InterfaceDescriptor { Name = "eth0", Addresses = new[] { host }, Mac = new MacAddress("00:07:7C:00:00:01") } }, file);
            var topology = new SimulatorApplication(file, s_vendor, new TimeProvider()).Topology;

            Assert.Equal(new[] { left.Hostname, unknownFirmware.Hostname }, topology.Devices.Select(d => d.Hostname));
            Assert.Equal("", topology.Devices[1].FirmwareVersion.ToString());
            var link = topology.PhysicalNetwork.Connections.Single();
            Assert.Equal(new object[] { left.Ports[1].Name, unknownFirmware.Ports[2].Name }, new object[] { link.LeftPort.PortName, link.RightPort.PortName });
            Assert.Empty(topology.PhysicalNetwork.DorroZaConnections);
        }

        [Fact]
        public void Simulated_diagnostics_report_the_port_snr_and_a_down_link()
        {
            var simulator = Load("SHDSL line.xml");
            var kit = new ModelKit();
            // A model node bearing the simulated co device's address; the probe reads its second
            // port, named "dsl 2" in the descriptor.
            var node = kit.Add(Switch(kit, AddressOf(simulator, "co").ToString(), "00:11:B4:31:00:00", "4.21.0"));
            var snr = new ConcreteMeasurementDescriptor("dsl 2", Unit.SnrMargin, new ShdslSnrProbe(node.Ports[1], new MeasurementFactory()));
            var descriptor = new DeviceDescriptor(node, new[] { snr });

            var up = FirstMeasurement(simulator.DiagnosticsEngine, descriptor, snr);
            simulator.LinkBreakerOrchestrator.BreakLink(simulator.Topology.PhysicalNetwork.Connections.Single());
            var down = FirstMeasurement(simulator.DiagnosticsEngine, descriptor, snr);

            // SNR margin is 15 while the line is up and 0 with comment "Link down" once the only
            // connection is broken.
            Assert.Equal(new double?[] { 15, 0 }, new[] { up.Value, down.Value });
            Assert.Equal("Link down", down.Comment);
        }

        /// <summary>
        /// Subscribes, starts monitoring at a 50 ms interval and waits up to 10 seconds for the
        /// first measurement. TrySetResult ignores later measurements made before Stop. The finally
        /// block stops the engine and removes the handler, so a second call on the same engine
        /// waits for a new measurement rather than reusing the old task.
        /// </summary>
        private static IMeasurement FirstMeasurement(IEngine engine, IDeviceDescriptor device, IConcreteMeasurementDescriptor measurement)
        {
            var made = new TaskCompletionSource<IMeasurement>();
            Action<IMeasurementEvent> handler = e => made.TrySetResult(e.Measurement);
            engine.MeasurementMade += handler;
            engine.Monitor(device, new[] { measurement });
            engine.Start(TimeSpan.FromMilliseconds(50));
            try
            {
                Assert.True(made.Task.Wait(TimeSpan.FromSeconds(10)));
                return made.Task.Result;
            }
            finally
            {
                engine.Stop();
                engine.MeasurementMade -= handler;
            }
        }

        /// <summary>
        /// Backups go to the temporary folder, device configuration goes through the simulator's
        /// config service, and NoProcesses throws if the service starts any process.
        /// </summary>
        private DorroZa.Services.Backup.Service BackupService(SimulatorApplication simulator) =>
            new DorroZa.Services.Backup.Service(m_folder.Settings(), new FileSystemService(), s_vendor, new NoProcesses(),
                LogManager.GetLogger(typeof(SimulatorTests)), new TimeProvider(), simulator.ConfigService);

        private DorroZa.Tests.Services.DeviceReference Reference(SimulatorApplication simulator, string deviceId)
        {
            var device = simulator.Topology.Devices.Single(d => d.Id == deviceId);
            // The chassis id is built from the device's base MAC, and every device backs up into
            // its own folder under the temporary folder.
            return new DorroZa.Tests.Services.DeviceReference
            {
                IpAddress = AddressOf(simulator, deviceId),
                Model = device.Model,
                FirmwareVersion = device.FirmwareVersion,
                ChassisId = LldpChassisId.MacAddress(device.BaseMac),
                BackupDirectory = Path.Combine(m_folder.Path, "backups", deviceId)
            };
        }

        /// <summary>
        /// A scanned TaldeVik switch with three Ethernet ports identified by MAC, as discovery
        /// leaves it.
        /// </summary>
        private static IVendorDeviceNode Switch(ModelKit kit, string ip, string baseMac, string firmware)
        {
            var version = Version.Parse(firmware);
            var mac = new MacAddress(baseMac).ToString();
            // Ports are named eth1 to eth3 from firmware 5.1.0 onward and 1 to 3 below it; each
            // port id is the MAC text with its last character replaced by the port number.
            var ports = Enumerable.Range(1, 3).Select(n => new VendorPortFactory().Create(
                PortNameParser.ParseSingleTaldeVikPort(version.Fullfills(Version.Parse("5.1.0")) ? $"eth{n}" : n.ToString(), PortType.Ethernet, version),
                PortType.Ethernet, LldpPortId.MacAddress(mac.Substring(0, mac.Length - 1) + n), false, n, PhysicalLayer.EthernetCopper, 4095 + n));
            var device = new VendorDeviceNodeFactory(new GuidProvider(), new NoAttachedObjects(), s_vendor).Create(kit.Network, ports.ToList());
            device.IPAddress = IPAddress.Parse(ip);
            device.Netmask = IPAddress.Parse("255.255.255.0");
            device.ChassisId = LldpChassisId.MacAddress(baseMac);
            device.Family = "RedFox";
            device.Model = "RFR-212";
            device.FirmwareVersion = version;
            device.Hostname = "sw-" + ip.Split('.').Last();
            device.Location = "lab";
            return device;
        }

        /// <summary>
        /// Supplies no attached-object constructors, so created nodes carry no extra objects.
        /// </summary>
        private sealed class NoAttachedObjects : IAttachedObjectConstructorsFactory
        {
            public IEnumerable<Func<INetworkNode, object>> Create() => new Func<INetworkNode, object>[0];
        }

        /// <summary>
        /// Discards command progress reports; the tests read only the final operation status.
        /// </summary>
        private sealed class NoProgress : ICommandStatusReporter
        {
            public void ReportProgress(int percent, string status)
            {
            }
        }

        /// <summary>
        /// Any process start throws, so a backup or restore that tried to run an external program
        /// would fail the test.
        /// </summary>
        private sealed class NoProcesses : IProcessStarter
        {
            public IProcess Start(string command, string arguments, bool redirectStandardInput = false, bool redirectStandardOutput = false,
                bool redirectStandardError = false, string workingDirectory = null, bool? useShellExecute = null) =>
                throw new InvalidOperationException("No process is started in this test.");
        }
    }
}
