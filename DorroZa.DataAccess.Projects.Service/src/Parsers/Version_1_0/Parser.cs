/*
 * Reads a project XML document into a project model in two passes. The first pass turns the
 * Project root's Settings, Devices with their Ports, Connections and Layout sections into plain
 * AST objects, decrypting encrypted setting values along the way. The second pass, ToModel, asks
 * the injected factories for the project, its nodes, ports and connections. Ports created for each
 * device are remembered by their file Id in one dictionary shared across the device loop, so the
 * connections, resolved last, can look them up. Serialize throws NotSupportedException, so this
 * class only reads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Windows;
using System.Xml.Linq;
using DorroZa.Common;
using DorroZa.DataAccess.Projects.Service.Parsers.Version_1_0.AST;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using Device = DorroZa.DataAccess.Projects.Service.Parsers.Version_1_0.AST.Device;
using Port = DorroZa.DataAccess.Projects.Service.Parsers.Version_1_0.AST.Port;
using Version = DorroZa.Common.Version;
using Connection = DorroZa.DataAccess.Projects.Service.Parsers.Version_1_0.AST.Connection;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_0
{
    public class Parser : IProjectParser
    {
        /// <summary>
        /// Every factory is required; a null argument throws ArgumentNullException naming that
        /// parameter before any field is assigned.
        /// </summary>
        public Parser(
            IProjectFactory projectFactory,
            IVendorDeviceNodeFactory vendorDeviceNodeFactory,
            IVendorPortFactory vendorPortFactory,
            IOemDeviceNodeFactory oemDeviceNodeFactory,
            IOemPortFactory oemPortFactory,
            IDorroZaNodeFactory dorroZaNodeFactory,
            IUnknownDeviceNodeFactory unknownDeviceNodeFactory,
            IDorroZaConnectionFactory dorroZaConnectionFactory,
            IUnknownPortFactory unknownPortFactory
            )
        {
            if (projectFactory == null)
                throw new ArgumentNullException("projectFactory");

            if (vendorDeviceNodeFactory == null)
                throw new ArgumentNullException("vendorDeviceNodeFactory");

            if (vendorPortFactory == null)
                throw new ArgumentNullException("vendorPortFactory");

            if (oemDeviceNodeFactory == null)
                throw new ArgumentNullException("oemDeviceNodeFactory");

            if (oemPortFactory == null)
                throw new ArgumentNullException("oemPortFactory");

            if (dorroZaNodeFactory == null)
                throw new ArgumentNullException("dorroZaNodeFactory");

            if (unknownDeviceNodeFactory == null)
                throw new ArgumentNullException("unknownDeviceNodeFactory");

            if (dorroZaConnectionFactory == null)
                throw new ArgumentNullException("dorroZaConnectionFactory");

            if (unknownPortFactory == null)
                throw new ArgumentNullException("unknownPortFactory");

            m_projectFactory = projectFactory;
            m_vendorDeviceNodeFactory = vendorDeviceNodeFactory;
            m_vendorPortFactory = vendorPortFactory;
            m_oemDeviceNodeFactory = oemDeviceNodeFactory;
            m_oemPortFactory = oemPortFactory;
            m_dorroZaNodeFactory = dorroZaNodeFactory;
            m_unknownDeviceNodeFactory = unknownDeviceNodeFactory;
            m_dorroZaConnectionFactory = dorroZaConnectionFactory;
            m_unknownPortFactory = unknownPortFactory;
        }

        public IProject Parse(string workingDirectory, XDocument document)
        {
            if (document == null)
                throw new ArgumentNullException("document");

            if (document.Root == null || document.Root.Name != "Project")
                throw new ArgumentException("Invalid project - Project root tag is missing.");

            // ToList and ToDictionary force the lazy section readers here, so the whole AST is
            // built before any factory is called. A malformed setting or missing attribute
            // therefore fails before a model object exists. ToDictionary throws ArgumentException
            // when two Device elements share an Id or two Position elements share a Node.
            var ast = new AST.Project
            {
                Settings = ParseProjectSettings(document.Root).ToList(),
                Devices = ParseDevices(document.Root).ToDictionary(kvp => kvp.Key, kvp => kvp.Value),
                Connections = ParseConnections(document.Root).ToList(),
                Layouts = ParseLayout(document.Root).ToDictionary(kvp => kvp.Key, kvp => kvp.Value)
            };

            return ToModel(workingDirectory, ast);
        }

        public XDocument Serialize(IProject project)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Base64-decodes the text and runs it through AES with the class's static key and IV. The
        /// decrypted stream is read as text, and ValueParser converts it to T.
        /// </summary>
        private T DecryptValue<T>(string cipherText)
        {
            // The 32-byte key gives AES-256, and the 16-byte IV matches the AES block size.
            using (var aesManaged = new AesManaged())
            using (var decryptor = aesManaged.CreateDecryptor(s_cryptoKey, s_cryptoInitializationVector))
            using (var memoryStream = new MemoryStream(Convert.FromBase64String(cipherText)))
            using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
            using (var streamReader = new StreamReader(cryptoStream))
                return (T)ValueParser.Parse(streamReader.ReadToEnd(), typeof(T));
        }

        /// <summary>
        /// Reads every Connection child of Connections lazily. A missing Connections element yields
        /// an empty sequence rather than an error.
        /// </summary>
        private IEnumerable<Connection> ParseConnections(XElement projectElement)
        {
            var connectionsElement = projectElement.Element("Connections");
            if (connectionsElement != null)
            {
                foreach (var connectionElement in connectionsElement.Elements("Connection"))
                {
                    // Port1 and Port2 hold file-wide port Ids, the keys ParsePort returns, and not
                    // indexes within a device.
                    yield return new Connection()
                    {
                        Port1Id = connectionElement.GetAttributeValue<int>("Port1"),
                        Port2Id = connectionElement.GetAttributeValue<int>("Port2"),
                        Up = connectionElement.GetAttributeValue<bool>("Up")
                    };
                }
            }
        }

        /// <summary>
        /// Yields one pair per Position element, keyed by the Node attribute, which must match a
        /// Device Id for ToModel to accept that device.
        /// </summary>
        private IEnumerable<KeyValuePair<int, Layout>> ParseLayout(XElement projectElement)
        {
            var layoutElement = projectElement.Element("Layout");
            if (layoutElement != null)
            {
                foreach (var positionElement in layoutElement.Elements("Position"))
                {
                    yield return new KeyValuePair<int, Layout>(
                        positionElement.GetAttributeValue<int>("Node"),
                        new Layout()
                        {
                            X = positionElement.GetAttributeValue<short>("X"),
                            Y = positionElement.GetAttributeValue<short>("Y")
                        }
                        );
                }
            }
        }

        private IEnumerable<KeyValuePair<int, Device>> ParseDevices(XElement projectElement)
        {
            var devicesElement = projectElement.Element("Devices");
            if (devicesElement != null)
            {
                foreach (var deviceElement in devicesElement.Elements("Device"))
                {
                    yield return ParseDevice(deviceElement);
                }
            }
        }

        /// <summary>
        /// Builds the AST device keyed by its Id attribute. Active is read with a default of true,
        /// the other scalar elements are read as optional values, and the nested Ports section is
        /// read into a dictionary by port Id.
        /// </summary>
        private KeyValuePair<int, Device> ParseDevice(XElement deviceElement)
        {
            return new KeyValuePair<int, Device>(
                deviceElement.GetAttributeValue<int>("Id"),
                new Device
                {
                    Active = deviceElement.GetElementValue<bool>("Active", true),
                    ScannedNetwork = deviceElement.GetOptionalElementValue<IPAddress>("ScannedNetwork"),
                    ScannedNetworkMask = deviceElement.GetOptionalElementValue<IPAddress>("ScannedNetworkMask"),
                    BaseMAC = deviceElement.GetOptionalElementValue<MacAddress>("BaseMAC"),
                    IP = deviceElement.GetOptionalElementValue<IPAddress>("IP"),
                    Netmask = deviceElement.GetOptionalElementValue<IPAddress>("Netmask"),
                    DefaultGateway = deviceElement.GetOptionalElementValue<IPAddress>("DefaultGateway"),
                    Family = deviceElement.GetOptionalElementValue<string>("Family"),
                    Model = deviceElement.GetOptionalElementValue<string>("Model"),
                    Firmware = deviceElement.GetOptionalElementValue<string>("Firmware"),
                    BackupFirmware = deviceElement.GetOptionalElementValue<string>("BackupFirmware"),
                    SerialNumber = deviceElement.GetOptionalElementValue<string>("SerialNumber"),
                    FRNT = deviceElement.GetOptionalElementValue<string>("FRNT"),
                    Hostname = deviceElement.GetOptionalElementValue<string>("Hostname"),
                    Location = deviceElement.GetOptionalElementValue<string>("Location"),
                    Ports = ParsePorts(deviceElement).ToDictionary(kvp => kvp.Key, kvp => kvp.Value)
                }
                );
        }

        private IEnumerable<KeyValuePair<int, Port>> ParsePorts(XElement deviceElement)
        {
            var portsElement = deviceElement.Element("Ports");
            if (portsElement != null)
            {
                foreach (var portElement in portsElement.Elements("Port"))
                {
                    yield return ParsePort(portElement);
                }
            }
        }

        private KeyValuePair<int, Port> ParsePort(XElement portElement)
        {
            // PortId is read as a required element because it later becomes the port's MAC-based
            // LLDP id. PortNumber and InterfaceIndex are read with a default of 0.
            return new KeyValuePair<int, Port>(
                portElement.GetAttributeValue<int>("Id"),
                new Port
                {
                    PortId = portElement.GetElementValue<string>("PortId"),
                    Description = portElement.GetOptionalElementValue<string>("Description"),
                    Type = portElement.GetOptionalElementValue<string>("Type"),
                    Speed = portElement.GetOptionalElementValue<string>("Speed"),
                    Duplex = portElement.GetOptionalElementValue<string>("Duplex"),
                    PortNumber = portElement.GetElementValue<int>("PortNumber", 0),
                    InterfaceIndex = portElement.GetElementValue<int>("InterfaceIndex", 0)
                }
                );
        }

        /// <summary>
        /// Each Setting must carry a Name. A plain Value wins when both attributes are present, so
        /// EncryptedValue is decrypted only when Value is absent.
        /// </summary>
        private IEnumerable<Setting> ParseProjectSettings(XElement projectElement)
        {
            var settingsElement = projectElement.Element("Settings");
            if (settingsElement != null)
            {
                foreach (var settingElement in settingsElement.Elements("Setting"))
                {
                    var name = settingElement.GetAttributeValue<string>("Name");
                    var value = settingElement.GetOptionalAttributeValue<string>("Value");
                    var encryptedValue = settingElement.GetOptionalAttributeValue<string>("EncryptedValue");

                    // Throws FileLoadException with the element's path when a setting has neither
                    // attribute.
                    if (value == null && encryptedValue == null)
                        throw new FileLoadException(string.Format("Element '{0}' has neither the 'Value' attribute nor the 'EncryptedValue' attribute.", settingElement.GetElementPath()));

                    yield return new Setting
                    {
                        Name = name,
                        Value = value ?? DecryptValue<string>(encryptedValue)
                    };
                }
            }
        }

        /// <summary>
        /// Builds the model in a fixed order that later steps depend on: settings and project
        /// first, then every device node, then the default admin password, and connections last,
        /// once all ports are known.
        /// </summary>
        private IProject ToModel(string workingDirectory, AST.Project source)
        {
            string adminPassword;
            var projectModel = m_projectFactory.Create(workingDirectory, ToProjectSettings(source.Settings, out adminPassword));
            // Maps a file port Id to its model port. Only the OEM, vendor and unknown branches
            // fill it, so ports listed under a DorroZa-family device are never registered.
            IDictionary<int, IPort> modelPortMemory = new Dictionary<int, IPort>();

            foreach (var deviceKvp in source.Devices)
            {
                Layout layout;
                // Every device needs a Position whose Node equals its Id, otherwise loading fails.
                // Positions naming no device are ignored.
                if (!source.Layouts.TryGetValue(deviceKvp.Key, out layout))
                    throw new FileLoadException(string.Format("Node with id = {0} is missing layout information.", deviceKvp.Key));

                projectModel.PhysicalNetwork.AddOrUpdateNode(ToModel(deviceKvp.Value, layout, modelPortMemory, projectModel.PhysicalNetwork), false);
            }

            // Runs after all nodes exist, so the project-wide AdminPassword fills in only nodes
            // implementing IDeviceNode whose own password is null or empty.
            if (!string.IsNullOrEmpty(adminPassword))
            {
                foreach (var node in projectModel.PhysicalNetwork.Nodes.OfType<IDeviceNode>())
                {
                    if (String.IsNullOrEmpty(node.AdminPassword))
                        node.AdminPassword = adminPassword;
                }
            }

            foreach (var connection in source.Connections)
            {
                // A port Id missing from the map yields null instead of an error, and that null
                // selects the connection kind below.
                var port1 = modelPortMemory.ContainsKey(connection.Port1Id) ? FindPort(connection.Port1Id, modelPortMemory) : null;
                var port2 = modelPortMemory.ContainsKey(connection.Port2Id) ? FindPort(connection.Port2Id, modelPortMemory) : null;

                // For example, a connection naming 7 and 99, where only 7 is known, links port 7's
                // device to the DorroZa node. A connection naming 98 and 99, both unknown, throws.
                if (port1 == null && port2 == null)
                    throw new FileLoadException(string.Format("Invalid connection between non existing ports {0} and {1}", connection.Port1Id, connection.Port2Id));

                // Single() requires exactly one DorroZa-family node in the network; with none or
                // several it throws. The Up flag is used only for port-to-port connections.
                if (port1 == null)
                    projectModel.PhysicalNetwork.AddConnection(m_dorroZaConnectionFactory.Create(projectModel.PhysicalNetwork.Nodes.OfType<IDorroZaNode>().Single(), port2.Device, port2));
                else if (port2 == null)
                    projectModel.PhysicalNetwork.AddConnection(m_dorroZaConnectionFactory.Create(projectModel.PhysicalNetwork.Nodes.OfType<IDorroZaNode>().Single(), port1.Device, port1));
                else
                    projectModel.PhysicalNetwork.AddPortConnection(connection.Up, port1, port2);
            }

            return projectModel;
        }

        /// <summary>
        /// Starts from defaults and overwrites them from matching settings. Names match
        /// case-insensitively, unknown names are ignored, and a repeated name keeps its last value.
        /// </summary>
        private IProjectSettings ToProjectSettings(IList<Setting> settings, out string adminPassword)
        {
            adminPassword = "";
            var autoUpdateSnmp = false;
            var snmpCommunity = "";
            // With no ScheduledBackupStartTime setting, the start time is the moment of loading.
            var scheduledBackupStartTime = DateTime.Now;
            var scheduledBackupInterval = TimeSpan.Zero;
            var scheduledBackupEnabled = false;
            var firmwareUpgradeRetryCount = FirmwareUpgradeSettings.DefaultRetryCount;
            var firmwareUpgradeNetworkStabilizationTime = FirmwareUpgradeSettings.DefaultNetworkStabilizationTime;
            var showHostnameAndLocation = false;
            var snmpAutoRefreshInterval = 0;
            var alarmMonitoringSettings = new AlarmMonitoringSettings();
            foreach (var setting in settings)
            {
                // Boolean.Parse, Int32.Parse and TimeSpan.Parse throw FormatException on text they
                // cannot read. ScheduledBackupInterval, FirmwareUpgradeNetworkStabilizationTime
                // and the integers use the current culture, while the start time and
                // AlarmCacheExpirationTime use the invariant culture.
                if (setting.Name.Equals("AdminPassword", StringComparison.OrdinalIgnoreCase))
                    adminPassword = setting.Value;
                else if (setting.Name.Equals("AutoUpdateSNMP", StringComparison.OrdinalIgnoreCase))
                    autoUpdateSnmp = Boolean.Parse(setting.Value);
                else if (setting.Name.Equals("SnmpCommunity", StringComparison.OrdinalIgnoreCase))
                    snmpCommunity = setting.Value;
                else if (setting.Name.Equals("ScheduledBackupStartTime", StringComparison.OrdinalIgnoreCase))
                    scheduledBackupStartTime = DateTime.Parse(setting.Value, CultureInfo.InvariantCulture);
                else if (setting.Name.Equals("ScheduledBackupInterval", StringComparison.OrdinalIgnoreCase))
                    scheduledBackupInterval = TimeSpan.Parse(setting.Value);
                else if (setting.Name.Equals("ScheduledBackupEnabled", StringComparison.OrdinalIgnoreCase))
                    scheduledBackupEnabled = Boolean.Parse(setting.Value);
                else if (setting.Name.Equals("FirmwareUpgradeRetryCount", StringComparison.OrdinalIgnoreCase))
                    firmwareUpgradeRetryCount = Int32.Parse(setting.Value);
                else if (setting.Name.Equals("FirmwareUpgradeNetworkStabilizationTime", StringComparison.OrdinalIgnoreCase))
                    firmwareUpgradeNetworkStabilizationTime = TimeSpan.Parse(setting.Value);
                else if (setting.Name.Equals("ShowHostnameAndLocation", StringComparison.OrdinalIgnoreCase))
                    showHostnameAndLocation = Boolean.Parse(setting.Value);
                else if (setting.Name.Equals("SnmpAutoRefreshInterval", StringComparison.OrdinalIgnoreCase))
                    snmpAutoRefreshInterval = Int32.Parse(setting.Value);
                else if (setting.Name.Equals("AlarmMonitoringEnabled", StringComparison.OrdinalIgnoreCase))
                    alarmMonitoringSettings.Enabled = Boolean.Parse(setting.Value);
                else if (setting.Name.Equals("ShouldCombineLinkAndFrntDownAlarms", StringComparison.OrdinalIgnoreCase))
                    alarmMonitoringSettings.ShouldCombineLinkAndFrntDownAlarms = Boolean.Parse(setting.Value);
                else if (setting.Name.Equals("AlarmEventLoggingEnabled", StringComparison.OrdinalIgnoreCase))
                    alarmMonitoringSettings.EventLogging.Enabled = Boolean.Parse(setting.Value);
                else if (setting.Name.Equals("AlarmEventLinesPerCsvFile", StringComparison.OrdinalIgnoreCase))
                    alarmMonitoringSettings.EventLogging.LinesPerCsvFile = Int32.Parse(setting.Value);
                else if (setting.Name.Equals("AlarmEventExportDirectoryPath", StringComparison.OrdinalIgnoreCase))
                    alarmMonitoringSettings.EventLogging.ExportDirectoryPath = setting.Value;
                else if (setting.Name.Equals("AlarmCacheExpirationTime", StringComparison.OrdinalIgnoreCase))
                    alarmMonitoringSettings.CacheExpirationTime = TimeSpan.Parse(setting.Value, CultureInfo.InvariantCulture);
            }

            // Syslog settings are not read from the file; they are always created disabled with a
            // line retain count of 2000.
            return new ProjectSettings(snmpCommunity, autoUpdateSnmp, scheduledBackupStartTime, scheduledBackupInterval,
                scheduledBackupEnabled, new FirmwareUpgradeSettings(firmwareUpgradeRetryCount, firmwareUpgradeNetworkStabilizationTime),
                showHostnameAndLocation, snmpAutoRefreshInterval, alarmMonitoringSettings, false,
                new SyslogSettings {IsEnabled = false, LineRetainCount = 2000});
        }

        /// <summary>
        /// Looks up a model port by file Id and turns a missing Id into a FileLoadException naming
        /// the port.
        /// </summary>
        private IPort FindPort(int portId, IDictionary<int, IPort> modelPortMemory)
        {
            IPort port;
            if (!modelPortMemory.TryGetValue(portId, out port))
                throw new FileLoadException(string.Format("Connection reference to port {0} is invalid. There is no such port.", portId));
            return port;
        }

        /// <summary>
        /// Picks the node kind in priority order: a Model starting with MRD or ADSL, ignoring case,
        /// gives an OEM node even when Family is DorroZa. Otherwise a DorroZa Family gives a bare
        /// DorroZa node, any other non-null Model gives a vendor node, and a null Model gives an
        /// unknown node.
        /// </summary>
        private INetworkNode ToModel(Device source, Layout sourceLayout, IDictionary<int, IPort> modelPortMemory, INetwork network)
        {
            var isDorroZa = String.Equals(source.Family, "DorroZa", StringComparison.OrdinalIgnoreCase);

            INetworkNode result;
            // For example, Model "mrd-310" with Family "DorroZa" takes this OEM branch. Family
            // "DorroZa" with Model "X" falls to the DorroZa branch, and Family "Acme" with no
            // Model becomes an unknown node.
            if (source.Model != null && (source.Model.StartsWith("MRD", StringComparison.OrdinalIgnoreCase) || source.Model.StartsWith("ADSL", StringComparison.OrdinalIgnoreCase)))
            {
                // Each port is registered in modelPortMemory before the node exists.
                // Dictionary.Add throws ArgumentException if another device already used the same
                // port Id.
                var ports = new List<IOemPort>();
                foreach (var port in source.Ports)
                {
                    var modelPort = ToModel(m_oemPortFactory, port.Value);
                    modelPortMemory.Add(port.Key, modelPort);
                    ports.Add(modelPort);
                }

                var modelNode = m_oemDeviceNodeFactory.Create(network, ports);
                modelNode.ScannedNetwork = source.ScannedNetwork;
                modelNode.ScannedNetworkMask = source.ScannedNetworkMask;
                // BaseMAC becomes a MAC-based LLDP chassis id; when BaseMAC is absent the chassis
                // id stays null.
                modelNode.ChassisId = (source.BaseMAC == null ? null : LldpChassisId.MacAddress(source.BaseMAC));
                modelNode.IPAddress = source.IP;
                modelNode.DefaultGateway = source.DefaultGateway;
                modelNode.Family = source.Family;
                modelNode.Model = source.Model;
                modelNode.FirmwareVersion = source.Firmware == null ? null : Version.Parse(source.Firmware);
                modelNode.SerialNumber = source.SerialNumber;
                modelNode.Hostname = source.Hostname;
                modelNode.Location = source.Location;
                modelNode.Netmask = source.Netmask;
                result = modelNode;
            }
            else if (isDorroZa)
            {
                // Only the network is passed, so this node gets no ports and no address, firmware
                // or naming data from the file.
                var modelNode = m_dorroZaNodeFactory.Create(network);
                result = modelNode;
            }
            else if (source.Model != null)
            {
                // Vendor nodes are the only kind that also take a backup firmware version and an
                // FRNT mode.
                var ports = new List<IVendorPort>();
                foreach (var port in source.Ports)
                {
                    var modelPort = ToModel(m_vendorPortFactory, port.Value);
                    modelPortMemory.Add(port.Key, modelPort);
                    ports.Add(modelPort);
                }

                var modelNode = m_vendorDeviceNodeFactory.Create(network, ports);
                modelNode.ScannedNetwork = source.ScannedNetwork;
                modelNode.ScannedNetworkMask = source.ScannedNetworkMask;
                modelNode.ChassisId = (source.BaseMAC == null ? null : LldpChassisId.MacAddress(source.BaseMAC));
                modelNode.IPAddress = source.IP;
                modelNode.DefaultGateway = source.DefaultGateway;
                modelNode.Family = source.Family;
                modelNode.Model = source.Model;
                modelNode.FirmwareVersion = source.Firmware == null ? null : Version.Parse(source.Firmware);
                modelNode.FirmwareBackupVersion = source.BackupFirmware == null ? null : Version.Parse(source.BackupFirmware);
                modelNode.SerialNumber = source.SerialNumber;
                // ParseFrntMode maps a missing or unrecognised FRNT value to FrntMode.None rather
                // than failing.
                modelNode.FRNTMode = ParseFrntMode(source.FRNT);
                modelNode.Hostname = source.Hostname;
                modelNode.Location = source.Location;
                modelNode.Netmask = source.Netmask;
                result = modelNode;
            }
            else
            {
                var ports = new List<IUnknownPort>();
                foreach (var port in source.Ports)
                {
                    var modelPort = ToModel(m_unknownPortFactory, port.Value);
                    modelPortMemory.Add(port.Key, modelPort);
                    ports.Add(modelPort);
                }

                var modelNode = m_unknownDeviceNodeFactory.Create(network, ports);
                modelNode.ScannedNetwork = source.ScannedNetwork;
                modelNode.ScannedNetworkMask = source.ScannedNetworkMask;
                modelNode.ChassisId = (source.BaseMAC == null ? null : LldpChassisId.MacAddress(source.BaseMAC));
                modelNode.IPAddress = source.IP;
                modelNode.DefaultGateway = source.DefaultGateway;
                modelNode.Family = source.Family;
                modelNode.Model = source.Model;
                modelNode.FirmwareVersion = source.Firmware == null ? null : Version.Parse(source.Firmware);
                modelNode.SerialNumber = source.SerialNumber;
                modelNode.Hostname = source.Hostname;
                modelNode.Location = source.Location;
                modelNode.Netmask = source.Netmask;
                result = modelNode;
            }

            // Turns the stored short X and Y into the node's Position.
            if (sourceLayout != null)
                result.Position = new Point(sourceLayout.X, sourceLayout.Y);

            return result;
        }

        /// <summary>
        /// Tries the enum's own names first, using the case-sensitive overload, so "Member" maps
        /// directly. It then accepts the FRNT_ prefixed spellings, so "FRNT_MEMBER" also gives
        /// Member. Anything else, including null, gives None.
        /// </summary>
        private static FrntMode ParseFrntMode(string frntMode)
        {
            FrntMode result;
            if (Enum.TryParse(frntMode, out result))
            {
                return result;
            }
            if (frntMode == "FRNT_FOCAL_POINT")
            {
                return FrntMode.FocalPoint;
            }
            if (frntMode == "FRNT_MEMBER")
            {
                return FrntMode.Member;
            }
            if (frntMode == "FRNT_DISABLED")
            {
                return FrntMode.Disabled;
            }
            return FrntMode.None;
        }

        /// <summary>
        /// All three port builders parse the Description into a port name with Ethernet as the
        /// default type, use PortId as a MAC-based LLDP port id, and fix the physical layer to
        /// copper Ethernet.
        /// </summary>
        private IVendorPort ToModel(IVendorPortFactory vendorPortFactory, Port source)
        {
            var portName = PortNameParser.ParseSingleTaldeVik4xPort(source.Description, PortType.Ethernet);
            // The vendor factory takes the false flag before PortNumber, while the OEM and unknown
            // factories take it after, so the argument order differs between them.
            return vendorPortFactory.Create(portName, portName.Type, LldpPortId.MacAddress(source.PortId), false, source.PortNumber, PhysicalLayer.EthernetCopper, source.InterfaceIndex);
        }

        private IOemPort ToModel(IOemPortFactory oemPortFactory, Port source)
        {
            var portName = PortNameParser.ParseSingleTaldeVik4xPort(source.Description, PortType.Ethernet);
            return oemPortFactory.Create(portName, portName.Type, LldpPortId.MacAddress(source.PortId), source.PortNumber, false, PhysicalLayer.EthernetCopper, source.InterfaceIndex);
        }

        private IUnknownPort ToModel(IUnknownPortFactory unknownPortFactory, Port source)
        {
            var portName = PortNameParser.ParseSingleTaldeVik4xPort(source.Description, PortType.Ethernet);
            return unknownPortFactory.Create(portName, portName.Type, LldpPortId.MacAddress(source.PortId), source.PortNumber, false, PhysicalLayer.EthernetCopper, source.InterfaceIndex);
        }

        /// <summary>
        /// Key and IV shared by every DecryptValue call; their lengths select AES-256 with a
        /// 16-byte IV.
        /// </summary>
        private static readonly byte[] s_cryptoKey = new byte[32]; // key placeholder
        private static readonly byte[] s_cryptoInitializationVector = new byte[16]; // initialization vector placeholder

        /// <summary>
        /// Factories injected through the constructor, which guarantees none of them is null.
        /// </summary>
        private readonly IProjectFactory m_projectFactory;
        private readonly IVendorDeviceNodeFactory m_vendorDeviceNodeFactory;
        private readonly IVendorPortFactory m_vendorPortFactory;
        private readonly IOemDeviceNodeFactory m_oemDeviceNodeFactory;
        private readonly IOemPortFactory m_oemPortFactory;
        private readonly IDorroZaNodeFactory m_dorroZaNodeFactory;
        private readonly IUnknownDeviceNodeFactory m_unknownDeviceNodeFactory;
        private readonly IDorroZaConnectionFactory m_dorroZaConnectionFactory;
        private readonly IUnknownPortFactory m_unknownPortFactory;
    }
}
