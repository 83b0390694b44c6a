/*
 * Exercises project saving, loading, upgrading and migration against real services.
 * ProjectServices wires the factories, ParserManager, settings and ProjectService by hand on a
 * unique temp folder; each test builds one, and Dispose removes the folder. Round-trip tests build
 * devices and connections through the same factories, save to an archive, load it back and compare
 * order-independent text descriptions. Other tests zip hand-written Project.xml files in older
 * schemas, or place a loose .proj file, to check parsing, upgrading, migration into the archive
 * folder and refusal of unreadable versions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml.Linq;
using Autofac;
using DorroZa.Common;
using DorroZa.DataAccess.Projects.Service;
using DorroZa.DataAccess.Settings;
using DorroZa.Models;
using DorroZa.Models.LogicalNetwork;
using DorroZa.Models.PhysicalNetwork;
using Ionic.Zip;
using log4net;
using VendorBranding;
using Xunit;
using Logical = DorroZa.Models.LogicalNetwork;
using Physical = DorroZa.Models.PhysicalNetwork;
using Version = DorroZa.Common.Version;

namespace DorroZa.Tests.DataAccess
{
    /// <summary>
    /// The project services wired as the program's container wires them, on a temp folder.
    /// </summary>
    internal sealed class ProjectServices : IDisposable
    {
        /// <summary>
        /// The single port, aggregate and DorroZa connection factory instances go both to the
        /// physical network factory and to ParserManager, so networks built in tests and networks
        /// parsed from files use the same factories. Order matters: Settings needs SettingsService,
        /// and ProjectService needs Settings and ParserManager.
        /// </summary>
        public ProjectServices()
        {
            // Folder and VendorPorts are set by their initializers, which run before this body, so
            // both already have values here.
            Directory.CreateDirectory(Folder);
            Vendor = new TestVendor(Folder);
            var guids = new GuidProvider();
            var attached = new NoAttachedObjects();
            var portConnections = new PortConnectionFactory();
            var aggregateConnections = new AggregatePortConnectionFactory();
            var dorroZaConnections = new DorroZaConnectionFactory();
            ProjectFactory = new ProjectFactory(
                new Physical.NetworkFactory(portConnections, aggregateConnections, new GraphFactory(), dorroZaConnections),
                new Logical.NetworkFactory(new LayerFactory(new Logical.DeviceNodeFactory(attached), new ConnectionFactory(), new LayerNodeFactory(attached))));
            VendorNodes = new VendorDeviceNodeFactory(guids, attached, Vendor);
            DorroZaNodes = new DorroZaNodeFactory(attached);
            DorroZaConnections = dorroZaConnections;
            ParserManager = new ParserManager(ProjectFactory, VendorNodes, VendorPorts, new OemDeviceNodeFactory(guids, attached, Vendor),
                new OemPortFactory(), DorroZaNodes, new UnknownDeviceNodeFactory(guids, attached, Vendor), portConnections,
                aggregateConnections, dorroZaConnections, new UnknownPortFactory());
            var fileSystem = new FileSystemService();
            var xmlIo = new XmlIo();
            SettingsService = new AppSettingsService(fileSystem, Vendor, LogManager.GetLogger(typeof(ProjectServices)));
            Settings = new AppSettings(SettingsService, new TestEnvironment(Folder));
            Service = new ProjectService(ParserManager, xmlIo, LogManager.GetLogger(typeof(ProjectServices)), fileSystem, Settings,
                guids, new ZipService(), ProjectFactory, new UpgradeManager(fileSystem, xmlIo, ParserManager));
        }

        /// <summary>
        /// The GUID in "N" format is 32 hex digits without dashes, so separate instances never
        /// share a folder.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "dz-data-" + Guid.NewGuid().ToString("N"));
        public TestVendor Vendor { get; }
        public IProjectFactory ProjectFactory { get; }
        public IVendorDeviceNodeFactory VendorNodes { get; }
        public IVendorPortFactory VendorPorts { get; } = new VendorPortFactory();
        public IDorroZaNodeFactory DorroZaNodes { get; }
        public IDorroZaConnectionFactory DorroZaConnections { get; }
        public ParserManager ParserManager { get; }
        public AppSettingsService SettingsService { get; }
        public AppSettings Settings { get; }
        public ProjectService Service { get; }

        /// <summary>
        /// Disposes the project service first, then deletes the whole temp tree recursively,
        /// including settings, archives and migrated files.
        /// </summary>
        public void Dispose()
        {
            Service.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// Both explicit implementations return an empty list, so no node built or parsed in these
    /// tests gets attached objects.
    /// </summary>
    internal sealed class NoAttachedObjects : Physical.IAttachedObjectConstructorsFactory, Logical.IAttachedObjectConstructorsFactory
    {
        IEnumerable<Func<INetworkNode, object>> Physical.IAttachedObjectConstructorsFactory.Create() => new Func<INetworkNode, object>[0];
        IEnumerable<Func<INode, object>> Logical.IAttachedObjectConstructorsFactory.Create() => new Func<INode, object>[0];
    }

    internal sealed class TestEnvironment : IApplicationEnvironment
    {
        /// <summary>
        /// Places the executable path inside the temp folder, so anything derived from it stays
        /// there too.
        /// </summary>
        public TestEnvironment(string folder) { ApplicationExecutablePath = Path.Combine(folder, "DorroZa.exe"); }
        public string ApplicationExecutablePath { get; }
    }

    /// <summary>
    /// The vendor name is an absolute temp folder, so the per-user folders the settings service
    /// combines from it all land in that folder.
    /// </summary>
    internal sealed class TestVendor : IVendor
    {
        /// <summary>
        /// Members the tests do not touch return null, and Initialize does nothing.
        /// </summary>
        public TestVendor(string folder) { VendorName = folder; }
        public string VendorName { get; }
        public IDevices Devices => null;
        public Assembly BrandingAssembly => null;
        public string ProductName => "DorroZa";
        public string WebSiteLabel => null;
        public Uri WebSiteUri => null;
        /// <summary>
        /// Loose project files use this extension and archives the next one, matching the file
        /// names the migration test uses.
        /// </summary>
        public string ProjectFileExtension => "proj";
        public string ProjectArchiveFileExtension => "nprj";
        public IVendorApplicationLogic ApplicationLogic => null;
        public IVendorResources Resources => null;
        public IExtensions Extensions => null;
        public void Initialize(IContainer container) { }
    }

    public class ProjectServiceTests : IDisposable
    {
        private readonly ProjectServices m_services = new ProjectServices();

        public void Dispose() => m_services.Dispose();

        /// <summary>
        /// Creates one Ethernet copper port per name, with port number i+1 and interface index
        /// 100+i: for "1/1", "1/2" that gives numbers 1 and 2 and indexes 100 and 101. Hostname and
        /// admin password are built from the IP, so two switches never share them and any swap on
        /// load shows in Describe. The node is added to the project's physical network before it is
        /// returned.
        /// </summary>
        private IVendorDeviceNode AddSwitch(IProject project, string ip, string mac, params string[] portNames)
        {
            var firmware = Version.Parse("4.3.1");
            var ports = portNames.Select((name, i) => m_services.VendorPorts.Create(
                PortNameParser.ParseSingleTaldeVikPort(name, PortType.Ethernet, firmware), PortType.Ethernet,
                LldpPortId.InterfaceName(name), false, i + 1, PhysicalLayer.EthernetCopper, 100 + i)).ToList();
            var node = m_services.VendorNodes.Create(project.PhysicalNetwork, ports);
            node.IPAddress = IPAddress.Parse(ip);
            node.Hostname = "sw-" + ip;
            node.FirmwareVersion = firmware;
            node.ChassisId = LldpChassisId.MacAddress(mac);
            node.AdminPassword = "secret-" + ip;
            node.Position = new System.Windows.Point(10, 20);
            project.PhysicalNetwork.AddOrUpdateNode(node, false);
            return node;
        }

        /// <summary>
        /// Builds one text block for comparing a project before and after a round trip. Vendor
        /// nodes are sorted by Id and connections sorted as strings, so load order does not matter.
        /// Each aggregate connection lists its member port pairs with their Up flag; every other
        /// connection is cast to IDorroZaConnection and shown by its device port, so any other
        /// connection type throws here. The last line adds the read community and the total node
        /// count, which includes non-vendor nodes such as the station.
        /// </summary>
        private static string Describe(IProject project)
        {
            var nodes = project.PhysicalNetwork.Nodes.OfType<IVendorDeviceNode>().OrderBy(n => n.Id).Select(n =>
                $"{n.Id} {n.IPAddress} {n.Hostname} {n.FirmwareVersion} {n.ChassisId.Value} {n.AdminPassword} {n.Position} " +
                string.Join(",", n.Ports.Select(p => $"{p.Name}/{p.PortId.Value}/{p.PortNumber}/{p.InterfaceIndex}")));
            var connections = project.PhysicalNetwork.Connections.Select(c =>
                c is IAggregatePortConnection a
                    ? string.Join("+", a.PortConnections.Select(pc => $"{pc.SourcePort.Name}-{pc.TargetPort.Name}:{pc.Up}"))
                    : $"dz-{((IDorroZaConnection)c).DevicePort.Name}").OrderBy(s => s);
            return string.Join("\n", nodes.Concat(connections)) + $"\n{project.Settings.SnmpReadCommunity} {project.PhysicalNetwork.Nodes.Count()}";
        }

        /// <summary>
        /// Runs once without a password and once with one, covering both plain and encrypted
        /// archives.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("pa55")]
        public void SavedProjectLoadsBackEqual(string password)
        {
            var project = m_services.Service.New();
            var a = AddSwitch(project, "127.0.0.11", "00:11:22:33:44:01", "1/1", "1/2");
            var b = AddSwitch(project, "127.0.0.12", "00:11:22:33:44:02", "1/1", "1/2");
            project.PhysicalNetwork.AddPortConnection(true, a.Ports.First(), b.Ports.First());
            var station = m_services.DorroZaNodes.Create(project.PhysicalNetwork);
            project.PhysicalNetwork.AddOrUpdateNode(station, false);
            // The station's connection ends on b's last port, so Describe shows a DorroZa
            // connection next to the port connection.
            project.PhysicalNetwork.AddConnection(m_services.DorroZaConnections.Create(station, b, b.Ports.Last()));
            var file = Path.Combine(m_services.Folder, "saved.nprj");

            m_services.Service.Save(project, file, password);
            var loaded = m_services.Service.Load(file, password);

            Assert.Equal(Describe(project), Describe(loaded));
            // Loading records the archive path and leaves the project marked clean.
            Assert.Equal(file, loaded.FileName);
            Assert.False(loaded.IsDirty);
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            var project = m_services.Service.New();
            AddSwitch(project, "127.0.0.11", "00:11:22:33:44:01", "1/1");
            var file = Path.Combine(m_services.Folder, "locked.nprj");
            m_services.Service.Save(project, file, "right");

            // The zip layer reports a wrong password as BadPasswordException, while
            // ProjectService.Load reports both a wrong and an omitted password as
            // PasswordRequiredException.
            Assert.Throws<BadPasswordException>(() =>
                new ZipService().ExtractArchive(file, Path.Combine(m_services.Folder, "x"), "wrong"));
            Assert.Throws<PasswordRequiredException>(() => m_services.Service.Load(file, "wrong"));
            Assert.Throws<PasswordRequiredException>(() => m_services.Service.Load(file));
        }

        /// <summary>
        /// Lays out an archive folder by hand, with Project.xml at the root and one config file
        /// under Configuration Backups/&lt;backupFolder&gt;, then zips it without a password. The
        /// folder and archive names are fixed, so each test calls it only once.
        /// </summary>
        private string ZipProject(XElement projectXml, string backupFolder)
        {
            var dir = Path.Combine(m_services.Folder, "old");
            Directory.CreateDirectory(Path.Combine(dir, "Configuration Backups", backupFolder));
            File.WriteAllText(Path.Combine(dir, "Configuration Backups", backupFolder, "config.cfg"), "hostname sw");
            projectXml.Save(Path.Combine(dir, "Project.xml"));
            var file = Path.Combine(m_services.Folder, "old.nprj");
            new ZipService().ArchiveDirectory(dir, file, null);
            return file;
        }

        /// <summary>
        /// Builds a project in the 1.0 schema: settings as Name/Value pairs, a device keyed by MAC
        /// with two ports (ids 11 and 12), a connection from port 11 to port 99, which matches no
        /// port, and layout positions keyed by device id.
        /// </summary>
        private static XElement Version10Project()
        {
            var xml = new XElement("Project", new XAttribute("Version", "1.0"),
                new XElement("Settings", new XElement("Setting", new XAttribute("Name", "SnmpCommunity"), new XAttribute("Value", "private"))),
                new XElement("Devices", new XElement("Device", new XAttribute("Id", 1),
                    new XElement("BaseMAC", "00:0a:1b:2c:3d:4e"), new XElement("IP", "127.0.0.21"),
                    new XElement("Family", "Switch"), new XElement("Model", "SW-8"), new XElement("Firmware", "4.2.0"),
                    new XElement("Hostname", "old"), new XElement("FRNT", "FRNT_MEMBER"),
                    new XElement("Ports",
                        new XElement("Port", new XAttribute("Id", 11), new XElement("PortId", "00:0a:1b:2c:3d:01"), new XElement("Description", "1"), new XElement("PortNumber", 1)),
                        new XElement("Port", new XAttribute("Id", 12), new XElement("PortId", "00:0a:1b:2c:3d:02"), new XElement("Description", "2"), new XElement("PortNumber", 2))))),
                new XElement("Connections", new XElement("Connection", new XAttribute("Port1", 11), new XAttribute("Port2", 99), new XAttribute("Up", true))),
                new XElement("Layout", new XElement("Position", new XAttribute("Node", 1), new XAttribute("X", 5), new XAttribute("Y", -7))));
            // A second device of family DorroZa with no ports or address; the next line gives it a
            // layout position too.
            xml.Element("Devices").Add(new XElement("Device", new XAttribute("Id", 2), new XElement("Family", "DorroZa")));
            xml.Element("Layout").Add(new XElement("Position", new XAttribute("Node", 2), new XAttribute("X", 0), new XAttribute("Y", 0)));
            return xml;
        }

        [Fact]
        public void Version10ProjectIsParsedAndUpgraded()
        {
            // The backup folder is named after the device's base MAC with dashes, which the
            // upgrade must re-key.
            var file = ZipProject(Version10Project(), "00-0a-1b-2c-3d-4e");

            var project = m_services.Service.Load(file);

            // Only the first device may come out as a vendor device; Single throws if there are
            // none or more than one.
            var device = project.PhysicalNetwork.Nodes.OfType<IVendorDeviceNode>().Single();
            Assert.Equal("private", project.Settings.SnmpReadCommunity);
            Assert.Equal(IPAddress.Parse("127.0.0.21"), device.IPAddress);
            Assert.Equal(FrntMode.Member, device.FRNTMode);
            Assert.Equal(new System.Windows.Point(5, -7), device.Position);
            Assert.Equal(2, device.Ports.Count());
            // The only connection left is of the DorroZa kind, so the port-11-to-99 entry does not
            // survive as a port connection.
            Assert.IsAssignableFrom<IDorroZaConnection>(project.PhysicalNetwork.Connections.Single());
            // The 2.1 upgrader re-keys the backup folder from the MAC to the device id.
            Assert.True(File.Exists(Path.Combine(project.BackupDirectory, device.Id.ToString("D"), "config.cfg")));
            Assert.False(Directory.Exists(Path.Combine(project.BackupDirectory, "00-0a-1b-2c-3d-4e")));
        }

        [Fact]
        public void OldProjectFileIsMigratedIntoTheArchiveFolder()
        {
            // Read before migration, because the migrated archive is expected to appear there.
            var archiveFolder = m_services.Settings.DefaultProjectArchiveFolder;
            // The test vendor name is the temp folder, so this is where the migration is expected
            // to find old project files.
            var oldFolder = Path.Combine(m_services.Folder, "DorroZa", "Projects");
            Directory.CreateDirectory(oldFolder);
            Version10Project().Save(Path.Combine(oldFolder, "plant.proj"));

            // The test expects the .proj file to be removed and an archive with the same base name
            // and the .nprj extension to appear in the archive folder, loadable with the old
            // device data.
            new MigrationService(m_services.Settings, new FileSystemService(), LogManager.GetLogger(typeof(ProjectServiceTests)),
                new GuidProvider(), m_services.Vendor, m_services.Service).MigrateProjectFiles();

            Assert.False(File.Exists(Path.Combine(oldFolder, "plant.proj")));
            var project = m_services.Service.Load(Path.Combine(archiveFolder, "plant.nprj"));
            Assert.Equal("old", project.PhysicalNetwork.Nodes.OfType<IVendorDeviceNode>().Single().Hostname);
        }

        [Fact]
        public void OldProjectFileIsKeptUnchangedWhenTheMigratedArchiveCannotBeSaved()
        {
            var oldFolder = Path.Combine(m_services.Folder, "DorroZa", "Projects");
            Directory.CreateDirectory(oldFolder);
            var oldFile = Path.Combine(oldFolder, "plant.proj");
            Version10Project().Save(oldFile);
            var original = File.ReadAllText(oldFile);
            // A folder in the archive's place makes saving the migrated archive fail.
            Directory.CreateDirectory(Path.Combine(m_services.Settings.DefaultProjectArchiveFolder, "plant.nprj"));

            new MigrationService(m_services.Settings, new FileSystemService(), LogManager.GetLogger(typeof(ProjectServiceTests)),
                new GuidProvider(), m_services.Vendor, m_services.Service).MigrateProjectFiles();

            // The old file must be left with exactly the text it had before the migration.
            Assert.Equal(original, File.ReadAllText(oldFile));
        }

        /// <summary>
        /// Versions 2.0 and 2.1 with an empty Network and no Settings element must still load, with
        /// default settings and no nodes.
        /// </summary>
        [Theory]
        [InlineData("2.0")]
        [InlineData("2.1")]
        public void ProjectWithoutSettingsIsOpenedWithDefaultSettings(string version)
        {
            var file = ZipProject(new XElement("Project", new XAttribute("Version", version),
                new XElement("Network", new XElement("Nodes"), new XElement("Connections"))), "none");

            var project = m_services.Service.Load(file);

            Assert.NotNull(project.Settings);
            Assert.Empty(project.PhysicalNetwork.Nodes);
        }

        /// <summary>
        /// Yields one line per node and recurses into each layer node. A layer node gives its path
        /// and position, then its own nodes under the extended path. A device node gives its layer
        /// path, the IP of the physical device behind it and its position. The caller sorts the
        /// lines, so sibling order does not matter.
        /// </summary>
        private static IEnumerable<string> DescribeLayer(IAbstractLayer layer, string path)
        {
            foreach (var node in layer.Nodes)
            {
                if (node is ILayerNode layerNode)
                {
                    yield return $"{path}/{layerNode.Layer.Name} {node.Position}";
                    foreach (var line in DescribeLayer(layerNode.Layer, path + "/" + layerNode.Layer.Name))
                        yield return line;
                }
                else
                    yield return $"{path} {((Physical.IDeviceNode)((Logical.IDeviceNode)node).Model).IPAddress} {node.Position}";
            }
        }

        [Fact]
        public void SavedLogicalLayoutLoadsBackEqual()
        {
            var project = m_services.Service.New();
            var a = AddSwitch(project, "127.0.0.11", "00:11:22:33:44:01", "1/1");
            AddSwitch(project, "127.0.0.12", "00:11:22:33:44:02", "1/1");
            var c = AddSwitch(project, "127.0.0.13", "00:11:22:33:44:03", "1/1");
            var root = project.CreateLogicalNetwork("main").RootLayer;
            root.ViewPort = new System.Windows.Rect(1, 2, 300, 200);
            // Root starts with all three devices; this moves every device except a into a new
            // layer, leaving root with a and the outer layer node.
            var outer = root.ReduceToLayer(root.Nodes.OfType<Logical.IDeviceNode>().Where(n => n.Model != a).ToArray());
            outer.Name = "outer";
            // The outer layer keeps one device next to the inner layer.
            outer.ReduceToLayer(outer.Nodes.OfType<Logical.IDeviceNode>().Where(n => n.Model == c).ToArray()).Name = "inner";
            var x = 5;
            // The nodes are copied to an array first, and arguments are evaluated left to right:
            // x++ yields 5 and leaves x at 6, so the first node gets (5, -6), the next (6, -7),
            // and so on, giving every node in all three layers a distinct position.
            foreach (var node in new[] { root.Nodes, outer.Nodes, outer.Nodes.OfType<ILayerNode>().Single().Layer.Nodes }.SelectMany(n => n).ToArray())
                node.Position = new System.Windows.Point(x++, -x);
            var file = Path.Combine(m_services.Folder, "layout.nprj");

            m_services.Service.Save(project, file, null);
            // The project was saved without a password, so Load needs none.
            var loaded = m_services.Service.Load(file).LogicalNetworks.Single().RootLayer;

            Assert.Equal(DescribeLayer(root, "").OrderBy(l => l), DescribeLayer(loaded, "").OrderBy(l => l));
            // The view port is compared separately, because DescribeLayer covers only nodes.
            Assert.Equal(root.ViewPort, loaded.ViewPort);
        }

        /// <summary>
        /// 3.0 is newer than supported, 0.9 is older and 2.x does not parse; each must fail with a
        /// FileLoadException whose message contains the given phrase.
        /// </summary>
        [Theory]
        [InlineData("3.0", "newer version")]
        [InlineData("0.9", "no longer suported")]
        [InlineData("2.x", "garbage")]
        public void UnreadableVersionIsRefused(string version, string message)
        {
            var file = ZipProject(new XElement("Project", new XAttribute("Version", version)), "none");

            var error = Assert.Throws<FileLoadException>(() => m_services.Service.Load(file));
            Assert.Contains(message, error.Message);
        }
    }
}
