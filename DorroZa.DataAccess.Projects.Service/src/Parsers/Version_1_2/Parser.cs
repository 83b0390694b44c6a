/*
 * Reads a version 1.2 project XML document into a network project model in two passes. Parse first
 * walks the Project root into intermediate AST objects (settings, devices with their ports and
 * VLANs, connections and layout positions) and forces every lazy iterator with ToList or
 * ToDictionary, so malformed input fails before any model is built. ToModel then turns settings
 * into project settings, creates one node per device through the injected factories while
 * recording each created port under its file id, applies a project-wide admin password to nodes
 * lacking one, and resolves connections against that port map. Encrypted values are Base64 AES
 * text; serialization is not supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using System.Xml.Linq;
using DorroZa.Common;
using Version = DorroZa.Common.Version;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_2
{
    /// <summary>
    /// Holds no per-parse state of its own: the port map and admin password live in locals passed
    /// between methods, so one instance can parse several documents in turn.
    /// </summary>
    public class Parser : IProjectParser
    {
        /// <summary>
        /// These factories are the only way nodes, ports and connections are created; which one is
        /// used depends on how the device ToModel overload classifies each device.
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

        public Parser(
            IProjectFactory projectFactory,
            IVendorDeviceNodeFactory vendorDeviceNodeFactory,
            IVendorPortFactory vendorPortFactory,
            IOemDeviceNodeFactory oemDeviceNodeFactory,
            IOemPortFactory oemPortFactory,
            IDorroZaNodeFactory dorroZaNodeFactory,
            IUnknownDeviceNodeFactory unknownDeviceNodeFactory,
            IDorroZaConnectionFactory dorroZaConnectionFactory,
            IUnknownPortFactory unknownPortFactory)
        {
            // Every factory is required, so a missing dependency fails here with
            // ArgumentNullException instead of partway through a parse.
            if (projectFactory == null)
                throw new ArgumentNullException(nameof(projectFactory));

            if (vendorDeviceNodeFactory == null)
                throw new ArgumentNullException(nameof(vendorDeviceNodeFactory));

            if (vendorPortFactory == null)
                throw new ArgumentNullException(nameof(vendorPortFactory));

            if (oemDeviceNodeFactory == null)
                throw new ArgumentNullException(nameof(oemDeviceNodeFactory));

            if (oemPortFactory == null)
                throw new ArgumentNullException(nameof(oemPortFactory));

            if (dorroZaNodeFactory == null)
                throw new ArgumentNullException(nameof(dorroZaNodeFactory));

            if (unknownDeviceNodeFactory == null)
                throw new ArgumentNullException(nameof(unknownDeviceNodeFactory));

            if (dorroZaConnectionFactory == null)
                throw new ArgumentNullException(nameof(dorroZaConnectionFactory));

            if (unknownPortFactory == null)
                throw new ArgumentNullException(nameof(unknownPortFactory));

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

        /// <summary>
        /// Either returns a fully built project or throws; workingDirectory is not checked here and
        /// is passed straight to the project factory.
        /// </summary>
        public IProject Parse(string workingDirectory, XDocument document)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));

            // The root name is compared with the plain name "Project" in no XML namespace, so a
            // Project root inside any namespace is rejected as well.
            if (document.Root == null || document.Root.Name != "Project")
                throw new ArgumentException("Invalid project - Project root tag is missing.");

            // A missing section yields an empty collection, while duplicate device ids or
            // duplicate layout Node ids make ToDictionary throw ArgumentException.
            var project = new AST.Project
                              {
                                  Settings = ParseProjectSettings(document.Root).ToList(),
                                  Devices = ParseDevices(document.Root).ToDictionary(kvp => kvp.Key, kvp => kvp.Value),
                                  Connections = ParseConnections(document.Root).ToList(),
                                  Layouts = ParseLayout(document.Root).ToDictionary(kvp => kvp.Key, kvp => kvp.Value)
                              };

            // Settings are converted before any device, which is how the project-wide admin
            // password is available once all nodes exist.
            return ToModel(workingDirectory, project);
        }

        public XDocument Serialize(IProject project)
        {
            throw new NotSupportedException("Serialization is not supported by this project parser version.");
        }

        /// <summary>
        /// Shared by every DecryptValue call; its 32 bytes select a 256-bit AES key.
        /// </summary>
        private static readonly byte[] s_cryptoKey = new byte[32];

        /// <summary>
        /// Its 16 bytes match the AES block size, which is the IV length AES requires.
        /// </summary>
        private static readonly byte[] s_cryptoInitializationVector = new byte[16];

        /// <summary>
        /// Decodes the Base64 text, decrypts it through a CryptoStream using the AesManaged
        /// defaults (CBC mode, PKCS7 padding), reads the whole plaintext as text and converts it to
        /// T. Bad Base64 throws FormatException and a bad final block throws
        /// CryptographicException, and either one aborts the whole parse.
        /// </summary>
        private T DecryptValue<T>(string cipherText)
        {
            using (var aes = new AesManaged())
            using (var decryptor = aes.CreateDecryptor(s_cryptoKey, s_cryptoInitializationVector))
            using (var inputStream = new MemoryStream(Convert.FromBase64String(cipherText)))
            using (var cryptoStream = new CryptoStream(inputStream, decryptor, CryptoStreamMode.Read))
            using (var outputStream = new StreamReader(cryptoStream))
            {
                // ValueParser.Parse returns an object that is cast here, so it must already be of
                // type T.
                return (T)ValueParser.Parse(outputStream.ReadToEnd(), typeof(T));
            }
        }

        /// <summary>
        /// Port ids are taken as written and not checked against devices here; ToModel resolves
        /// them later through the port map.
        /// </summary>
        private IEnumerable<AST.Connection> ParseConnections(XElement projectElement)
        {
            var connectionsElement = projectElement.Element("Connections");
            if (connectionsElement != null)
            {
                foreach (var connectionElement in connectionsElement.Elements("Connection"))
                {
                    yield return new AST.Connection
                    {
                        Port1Id = connectionElement.GetAttributeValue<int>("Port1"),
                        Port2Id = connectionElement.GetAttributeValue<int>("Port2"),
                        Up = connectionElement.GetAttributeValue<bool>("Up")
                    };
                }
            }
        }

        /// <summary>
        /// Keyed by the Node attribute, which must match a device Id: ToModel throws for a device
        /// that has no Position, while a Position with no matching device is ignored.
        /// </summary>
        private IEnumerable<KeyValuePair<int, AST.Layout>> ParseLayout(XElement projectElement)
        {
            var layoutElement = projectElement.Element("Layout");
            if (layoutElement != null)
            {
                foreach (var positionElement in layoutElement.Elements("Position"))
                {
                    // X and Y later become the node's Position as a System.Windows.Point.
                    yield return new KeyValuePair<int, AST.Layout>(positionElement.GetAttributeValue<int>("Node"), new AST.Layout
                    {
                        X = positionElement.GetAttributeValue<int>("X"),
                        Y = positionElement.GetAttributeValue<int>("Y")
                    });
                }
            }
        }

        /// <summary>
        /// Each Device element is parsed in full, including its ports, as soon as Parse
        /// materializes this sequence.
        /// </summary>
        private IEnumerable<KeyValuePair<int, AST.Device>> ParseDevices(XElement projectElement)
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

        private KeyValuePair<int, AST.Device> ParseDevice(XElement deviceElement)
        {
            // The Id attribute is the key that Layout Node ids refer to. SnmpReadCommunity and
            // AdminPassword are decrypted when present and become empty strings when absent, so
            // neither is null after parsing. A port without an LldpPortId element aborts the whole
            // parse.
            return new KeyValuePair<int, AST.Device>(deviceElement.GetAttributeValue<int>("Id"), new AST.Device
            {
                Active = deviceElement.GetElementValue("Active", true),
                ScannedNetwork = deviceElement.GetOptionalElementValue<IPAddress>("ScannedNetwork"),
                ScannedNetworkMask = deviceElement.GetOptionalElementValue<IPAddress>("ScannedNetworkMask"),
                ArpMAC = deviceElement.GetOptionalElementValue<MacAddress>("ArpMAC"),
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
                SnmpReadCommunity = deviceElement.GetOptionalElementValue<string>("SnmpReadCommunity") != null
                                        ? DecryptValue<string>(deviceElement.GetOptionalElementValue<string>("SnmpReadCommunity"))
                                        : "",
                AdminPassword = deviceElement.GetOptionalElementValue<string>("AdminPassword") != null
                                    ? DecryptValue<string>(deviceElement.GetOptionalElementValue<string>("AdminPassword"))
                                    : "",
                Ports = ParsePorts(deviceElement).ToDictionary(kvp => kvp.Key, kvp => kvp.Value),
                LldpChassisId = ParseLldpChassisId(deviceElement),
                VlanIds = ParseVlans(deviceElement).ToDictionary(kvp => kvp.Key, kvp => kvp.Value)
            });
        }

        /// <summary>
        /// The chassis id is optional, but once the element is present its Type attribute is
        /// required.
        /// </summary>
        private AST.LldpChassisId ParseLldpChassisId(XElement deviceElement)
        {
            var element = deviceElement.Element("LldpChassisId");

            if (element == null)
                return null;

            var typeAttr = element.Attribute("Type");

            if (typeAttr == null)
                throw new FileLoadException(string.Format("Element '{0}' does not have the Type attribute.", element.GetElementPath()));

            // Type is matched case-insensitively against AST.LldpChassisIdType names, so
            // "macaddress" gives MacAddress; an unknown name makes Enum.Parse throw
            // ArgumentException, and a numeric string is accepted as a raw enum value.
            return new AST.LldpChassisId
                       {
                           Type = (AST.LldpChassisIdType)Enum.Parse(typeof(AST.LldpChassisIdType), typeAttr.Value, true),
                           Value = element.Value
                       };
        }

        /// <summary>
        /// Yields pairs of the Vlan Id attribute and its VlanId child; only the VlanId values ever
        /// reach the model.
        /// </summary>
        private IEnumerable<KeyValuePair<int, int>> ParseVlans(XElement deviceElement)
        {
            var vlansElement = deviceElement.Element("Vlans");

            if (vlansElement != null)
            {
                foreach (var vlanId in vlansElement.Elements("Vlan"))
                    yield return ParseVlan(vlanId);
            }
        }

        private KeyValuePair<int, int> ParseVlan(XElement vlanElement)
        {
            return new KeyValuePair<int, int>(vlanElement.GetAttributeValue<int>("Id"), vlanElement.GetElementValue("VlanId", 0));
        }

        /// <summary>
        /// Port keys are file-wide ids: ToModel stores ports from every device in one dictionary,
        /// so two devices cannot reuse a port id.
        /// </summary>
        private IEnumerable<KeyValuePair<int, AST.Port>> ParsePorts(XElement deviceElement)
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

        private KeyValuePair<int, AST.Port> ParsePort(XElement portElement)
        {
            // Only LldpPortId is mandatory; the remaining fields are optional text or numbers.
            return new KeyValuePair<int, AST.Port>(portElement.GetAttributeValue<int>("Id"), new AST.Port
            {
                LldpPortId = ParseLldpPortId(portElement),
                Description = portElement.GetOptionalElementValue<string>("Description"),
                Type = portElement.GetOptionalElementValue<string>("Type"),
                Speed = portElement.GetOptionalElementValue<string>("Speed"),
                Duplex = portElement.GetOptionalElementValue<string>("Duplex"),
                PortNumber = portElement.GetElementValue("PortNumber", 0),
                InterfaceIndex = portElement.GetElementValue("InterfaceIndex", 0),
                IsManuallyAdded = portElement.GetOptionalElementValue<bool>("IsManuallyAdded", false),
            });
        }

        /// <summary>
        /// Unlike the chassis id, a port's LldpPortId is mandatory. A missing element or a missing
        /// Type throws FileLoadException naming the element path, and Type is matched
        /// case-insensitively against AST.LldpPortIdType names.
        /// </summary>
        private AST.LldpPortId ParseLldpPortId(XElement portElement)
        {
            var lldpPortIdElement = portElement.Element("LldpPortId");

            if (lldpPortIdElement == null)
                throw new FileLoadException(string.Format("Element '{0}' does not have the LldpPortId subelement.", portElement.GetElementPath()));

            var typeAttr = lldpPortIdElement.Attribute("Type");

            if (typeAttr == null)
                throw new FileLoadException(string.Format("Element '{0}' does not have the Type attribute.", lldpPortIdElement.GetElementPath()));

            return new AST.LldpPortId
                       {
                           Type = (AST.LldpPortIdType)Enum.Parse(typeof(AST.LldpPortIdType), typeAttr.Value, true),
                           Value = lldpPortIdElement.Value
                       };
        }

        /// <summary>
        /// Each Setting needs a Name and at least one of Value or EncryptedValue. A plain Value
        /// wins when both are present and EncryptedValue is decrypted only when Value is absent;
        /// for example, Value="x" plus an EncryptedValue gives "x" without decrypting anything.
        /// </summary>
        private IEnumerable<AST.Setting> ParseProjectSettings(XElement projectElement)
        {
            var settingsElement = projectElement.Element("Settings");
            if (settingsElement != null)
            {
                foreach (var projectSettingElement in settingsElement.Elements("Setting"))
                {
                    var name = projectSettingElement.GetAttributeValue<string>("Name");
                    var val = projectSettingElement.GetOptionalAttributeValue<string>("Value");
                    var enVal = projectSettingElement.GetOptionalAttributeValue<string>("EncryptedValue");

                    if (val == null &&
                        enVal == null)
                    {
                        throw new FileLoadException(String.Format("Element '{0}' has neither the 'Value' attribute nor the 'EncryptedValue' attribute.",
                            projectSettingElement.GetElementPath()));
                    }

                    // Settings stay as name and text pairs here; type conversion happens later in
                    // ToProjectSettings.
                    yield return new AST.Setting
                    {
                        Name = name,
                        Value = val ?? DecryptValue<string>(enVal)
                    };
                }
            }
        }

        /// <summary>
        /// The order of steps matters: every node must exist before connections are handled, so
        /// that all port ids are already in the port map, and the admin password pass needs all
        /// device nodes to be present.
        /// </summary>
        private IProject ToModel(string workingDirectory, AST.Project source)
        {
            string adminPassword;
            // adminPassword comes out of the settings pass and is not stored in the settings
            // object; it is only applied to nodes further down.
            var destination = m_projectFactory.Create(workingDirectory, ToProjectSettings(source.Settings, out adminPassword));
            // Maps each file port id to the port object created for it; the device ToModel
            // overload fills it and the connection loop reads it.
            var modelPortMemory = new Dictionary<int, IPort>();

            foreach (var device in source.Devices)
            {
                AST.Layout sourceLayout;

                // Every device must have a Position, otherwise FileLoadException reports the
                // device id.
                if (!source.Layouts.TryGetValue(device.Key, out sourceLayout))
                    throw new FileLoadException(string.Format("Node with id = {0} is missing layout information.", device.Key));

                // Each node is built against the project's own physical network, and its ports are
                // recorded in the port map before the next device is processed.
                destination.PhysicalNetwork.AddOrUpdateNode(ToModel(device.Value, sourceLayout, modelPortMemory, destination.PhysicalNetwork), false);
            }

            // if this project does not have a common admin password yet but one was in the project file then apply it to 
            // all device nodes that do not have an admin password yet directly in the project file
            if (!String.IsNullOrEmpty(adminPassword))
            {
                // Only IDeviceNode instances are considered, and a password already set from the
                // device's own element is kept.
                foreach (IDeviceNode n in destination.PhysicalNetwork.Nodes.OfType<IDeviceNode>())
                {
                    if (String.IsNullOrEmpty(n.AdminPassword))
                        n.AdminPassword = adminPassword;
                }
            }

            // A connection with one unknown port id is treated as a link between the project's
            // single DorroZa node and the known port. DorroZa nodes register no ports, so an id
            // that matches no port of another device lands here; for example, Port1=7 unknown and
            // Port2=12 on switch A give a DorroZa connection to A through port 12.
            foreach (var connection in source.Connections)
            {
                var port1 = modelPortMemory.ContainsKey(connection.Port1Id) ? FindPort(connection.Port1Id, modelPortMemory) : null;
                var port2 = modelPortMemory.ContainsKey(connection.Port2Id) ? FindPort(connection.Port2Id, modelPortMemory) : null;
                // Only when neither id matches a recorded port is the connection rejected.
                if (port1 == null && port2 == null)
                    throw new FileLoadException(string.Format("Invalid connection between non existing ports {0} and {1}", connection.Port1Id, connection.Port2Id));

                // Single() throws InvalidOperationException when there are zero or several DorroZa
                // nodes, so a one-sided connection needs exactly one device whose Family is
                // DorroZa and whose Model does not start with MRD or ADSL.
                if (port1 == null)
                {
                    destination.PhysicalNetwork.AddConnection(
                        m_dorroZaConnectionFactory.Create(
                            destination.PhysicalNetwork.Nodes.OfType<IDorroZaNode>().Single(),
                            port2.Device,
                            port2));
                }
                else if (port2 == null)
                {
                    destination.PhysicalNetwork.AddConnection(
                        m_dorroZaConnectionFactory.Create(
                            destination.PhysicalNetwork.Nodes.OfType<IDorroZaNode>().Single(),
                            port1.Device,
                            port1));
                }
                else
                {
                    // Only connections between two known ports carry the Up flag; one-sided
                    // connections drop it.
                    destination.PhysicalNetwork.AddPortConnection(connection.Up, port1, port2);
                }
            }

            return destination;
        }

        /// <summary>
        /// Setting names are matched case-insensitively, unknown names are ignored, and a repeated
        /// name lets the last one win. bool.Parse, int.Parse and TimeSpan.Parse throw
        /// FormatException on malformed text. Only ScheduledBackupStartTime and
        /// AlarmCacheExpirationTime are parsed with the invariant culture; the int and TimeSpan
        /// values use the current culture.
        /// </summary>
        private IProjectSettings ToProjectSettings(IList<AST.Setting> settings, out string adminPassword)
        {
            // adminPassword is always assigned and stays empty when there is no AdminPassword
            // setting, which ToModel reads as nothing to apply.
            adminPassword = "";
            var autoUpdateSNMP = false;
            var snmpReadCommunity = "";
            // Without a ScheduledBackupStartTime setting, the start time is the moment of parsing.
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
                if (setting.Name.Equals("AdminPassword", StringComparison.OrdinalIgnoreCase))
                    adminPassword = setting.Value;
                else if (setting.Name.Equals("AutoUpdateSNMP", StringComparison.OrdinalIgnoreCase))
                    autoUpdateSNMP = bool.Parse(setting.Value);
                else if (setting.Name.Equals("SnmpReadCommunity", StringComparison.OrdinalIgnoreCase))
                    snmpReadCommunity = setting.Value;
                else if (setting.Name.Equals("ScheduledBackupStartTime", StringComparison.OrdinalIgnoreCase))
                    scheduledBackupStartTime = DateTime.Parse(setting.Value, System.Globalization.CultureInfo.InvariantCulture);
                else if (setting.Name.Equals("ScheduledBackupInterval", StringComparison.OrdinalIgnoreCase))
                    scheduledBackupInterval = TimeSpan.Parse(setting.Value);
                else if (setting.Name.Equals("ScheduledBackupEnabled", StringComparison.OrdinalIgnoreCase))
                    scheduledBackupEnabled = bool.Parse(setting.Value);
                else if (setting.Name.Equals("FirmwareUpgradeRetryCount", StringComparison.OrdinalIgnoreCase))
                    firmwareUpgradeRetryCount = int.Parse(setting.Value);
                else if (setting.Name.Equals("FirmwareUpgradeNetworkStabilizationTime", StringComparison.OrdinalIgnoreCase))
                    firmwareUpgradeNetworkStabilizationTime = TimeSpan.Parse(setting.Value);
                else if (setting.Name.Equals("ShowHostnameAndLocation", StringComparison.OrdinalIgnoreCase))
                    showHostnameAndLocation = bool.Parse(setting.Value);
                else if (setting.Name.Equals("SnmpAutoRefreshInterval", StringComparison.OrdinalIgnoreCase))
                    snmpAutoRefreshInterval = int.Parse(setting.Value);
                else if (setting.Name.Equals("AlarmMonitoringEnabled", StringComparison.OrdinalIgnoreCase))
                    alarmMonitoringSettings.Enabled = bool.Parse(setting.Value);
                else if (setting.Name.Equals("ShouldCombineLinkAndFrntDownAlarms", StringComparison.OrdinalIgnoreCase))
                    alarmMonitoringSettings.ShouldCombineLinkAndFrntDownAlarms = bool.Parse(setting.Value);
                else if (setting.Name.Equals("AlarmEventLoggingEnabled", StringComparison.OrdinalIgnoreCase))
                    alarmMonitoringSettings.EventLogging.Enabled = bool.Parse(setting.Value);
                else if (setting.Name.Equals("AlarmEventLinesPerCsvFile", StringComparison.OrdinalIgnoreCase))
                    alarmMonitoringSettings.EventLogging.LinesPerCsvFile = Int32.Parse(setting.Value);
                else if (setting.Name.Equals("AlarmEventExportDirectoryPath", StringComparison.OrdinalIgnoreCase))
                    alarmMonitoringSettings.EventLogging.ExportDirectoryPath = setting.Value;
                else if (setting.Name.Equals("AlarmCacheExpirationTime", StringComparison.OrdinalIgnoreCase))
                    alarmMonitoringSettings.CacheExpirationTime = TimeSpan.Parse(setting.Value, System.Globalization.CultureInfo.InvariantCulture);
            }

            // The syslog settings are fixed here, disabled with a line retain count of 2000,
            // whatever the file contains.
            return new ProjectSettings(snmpReadCommunity, autoUpdateSNMP, scheduledBackupStartTime, scheduledBackupInterval, 
                scheduledBackupEnabled, new FirmwareUpgradeSettings(firmwareUpgradeRetryCount, firmwareUpgradeNetworkStabilizationTime), showHostnameAndLocation, snmpAutoRefreshInterval, alarmMonitoringSettings, false, new SyslogSettings { IsEnabled = false, LineRetainCount = 2000 });
        }

        /// <summary>
        /// Throws FileLoadException for an unknown id; the connection loop checks ContainsKey
        /// first, so from there it only looks the port up.
        /// </summary>
        private IPort FindPort(int portId, IDictionary<int, IPort> modelPortMemory)
        {
            IPort result;

            if (!modelPortMemory.TryGetValue(portId, out result))
                throw new FileLoadException(string.Format("Connection reference to port {0} is invalid. There is no such port.", portId));

            return result;
        }

        /// <summary>
        /// Picks the node kind in a fixed order. A Model starting with MRD or ADSL (in any case)
        /// gives an OEM node even if Family is DorroZa; otherwise a DorroZa Family gives a DorroZa
        /// node; otherwise any non-null Model gives a vendor node; a null Model gives an unknown
        /// node. For example, Family "DorroZa" with Model "ADSL-2" gives OEM, and with Model "X1"
        /// gives a DorroZa node.
        /// </summary>
        private INetworkNode ToModel(AST.Device source, AST.Layout sourceLayout, IDictionary<int, IPort> modelPortMemory, INetwork network)
        {
            // A null Family compares as not equal, so it is never treated as DorroZa.
            var isDorroZa = String.Equals(source.Family, "DorroZa", StringComparison.OrdinalIgnoreCase);

            INetworkNode result;
            if (source.Model != null && (source.Model.StartsWith("MRD", StringComparison.OrdinalIgnoreCase) ||
                                         source.Model.StartsWith("ADSL", StringComparison.OrdinalIgnoreCase)))
            {
                var ports = new List<IOemPort>();
                foreach (var item in source.Ports)
                {
                    var port = ToModel(m_oemPortFactory, item.Value);
                    // Add throws ArgumentException when an earlier device already recorded this
                    // port id.
                    modelPortMemory.Add(item.Key, port);
                    ports.Add(port);
                }

                IOemDeviceNode node = m_oemDeviceNodeFactory.Create(network, ports);
                node.ScannedNetwork = source.ScannedNetwork;
                node.ScannedNetworkMask = source.ScannedNetworkMask;
                node.ChassisId = source.LldpChassisId == null ? null : ToModel(source.LldpChassisId);
                node.IPAddress = source.IP;
                node.ArpMAC = source.ArpMAC;
                node.DefaultGateway = source.DefaultGateway;
                node.Family = source.Family;
                node.Model = source.Model;
                // Firmware text is parsed only when it is present; a null Firmware leaves
                // FirmwareVersion null.
                node.FirmwareVersion = source.Firmware == null ? null : Version.Parse(source.Firmware);
                node.SerialNumber = source.SerialNumber;
                node.Hostname = source.Hostname;
                node.Location = source.Location;
                node.Netmask = source.Netmask;
                node.SnmpReadCommunity = source.SnmpReadCommunity;
                node.AdminPassword = source.AdminPassword;

                // Only the VlanId values are added; the Id attributes of the Vlan elements are
                // dropped.
                foreach (var item in source.VlanIds)
                {
                    node.VlanIds.Add(item.Value);
                }

                result = node;
            }
            else if (isDorroZa)
            {
                // A DorroZa node takes nothing from the device element but its position: ports,
                // addresses, passwords and VLANs are ignored, and its ports never enter the port
                // map.
                var node = m_dorroZaNodeFactory.Create(network);
                result = node;
            }
            else if (source.Model != null)
            {
                var ports = new List<IVendorPort>();
                foreach (var item in source.Ports)
                {
                    var port = ToModel(m_vendorPortFactory, item.Value);
                    modelPortMemory.Add(item.Key, port);
                    ports.Add(port);
                }

                IVendorDeviceNode node = m_vendorDeviceNodeFactory.Create(network, ports);
                node.ScannedNetwork = source.ScannedNetwork;
                node.ScannedNetworkMask = source.ScannedNetworkMask;
                node.ChassisId = source.LldpChassisId == null ? null : ToModel(source.LldpChassisId);
                node.IPAddress = source.IP;
                node.ArpMAC = source.ArpMAC;
                node.DefaultGateway = source.DefaultGateway;
                node.Family = source.Family;
                node.Model = source.Model;
                node.FirmwareVersion = source.Firmware == null ? null : Version.Parse(source.Firmware);
                // Only vendor nodes receive a backup firmware version and an FRNT mode.
                node.FirmwareBackupVersion = source.BackupFirmware == null ? null : Version.Parse(source.BackupFirmware);
                node.SerialNumber = source.SerialNumber;
                node.FRNTMode = ParseFrntMode(source.FRNT);
                node.Hostname = source.Hostname;
                node.Location = source.Location;
                node.Netmask = source.Netmask;
                node.AdminPassword = source.AdminPassword;
                node.SnmpReadCommunity = source.SnmpReadCommunity;

                foreach (var item in source.VlanIds)
                {
                    node.VlanIds.Add(item.Value);
                }

                result = node;
            }
            else
            {
                // "unknown device"
                var ports = new List<IUnknownPort>();
                // Unknown devices still register their ports, so connections can reach them like
                // any other device.
                foreach (var item in source.Ports)
                {
                    var port = ToModel(m_unknownPortFactory, item.Value);
                    modelPortMemory.Add(item.Key, port);
                    ports.Add(port);
                }

                IUnknownDeviceNode node = m_unknownDeviceNodeFactory.Create(network, ports);
                node.ScannedNetwork = source.ScannedNetwork;
                node.ScannedNetworkMask = source.ScannedNetworkMask;
                node.ChassisId = source.LldpChassisId == null ? null : ToModel(source.LldpChassisId);
                node.IPAddress = source.IP;
                node.ArpMAC = source.ArpMAC;
                node.DefaultGateway = source.DefaultGateway;
                node.Family = source.Family;
                node.Model = source.Model;
                node.FirmwareVersion = source.Firmware == null ? null : Version.Parse(source.Firmware);
                node.SerialNumber = source.SerialNumber;
                node.Hostname = source.Hostname;
                node.Location = source.Location;
                node.Netmask = source.Netmask;
                node.AdminPassword = source.AdminPassword;
                node.SnmpReadCommunity = source.SnmpReadCommunity;

                foreach (var item in source.VlanIds)
                {
                    node.VlanIds.Add(item.Value);
                }

                result = node;
            }

            // The position is set for every node kind, DorroZa nodes included.
            if (sourceLayout != null)
                result.Position = new global::System.Windows.Point(sourceLayout.X, sourceLayout.Y);

            return result;
        }

        /// <summary>
        /// First tries Enum.TryParse, which is case-sensitive and also accepts numeric text, then
        /// the three FRNT_ literals; anything else, null included, gives FrntMode.None. For
        /// example, "FRNT_MEMBER" gives Member.
        /// </summary>
        private static FrntMode ParseFrntMode(string frntMode)
        {
            FrntMode result;
            if (Enum.TryParse(frntMode, out result))
                return result;

            if (frntMode == "FRNT_FOCAL_POINT")
                return FrntMode.FocalPoint;
            if (frntMode == "FRNT_MEMBER")
                return FrntMode.Member;
            if (frntMode == "FRNT_DISABLED")
                return FrntMode.Disabled;

            return FrntMode.None;
        }

        /// <summary>
        /// Maps each AST chassis id type to the LldpChassisId factory of the same name. The default
        /// branch is reached when a numeric Type such as "99" gets through Enum.Parse as an unnamed
        /// value.
        /// </summary>
        private LldpChassisId ToModel(AST.LldpChassisId chassisId)
        {
            switch (chassisId.Type)
            {
                case AST.LldpChassisIdType.Reserved:
                    return LldpChassisId.Reserved(chassisId.Value);
                case AST.LldpChassisIdType.InterfaceAlias:
                    return LldpChassisId.InterfaceAlias(chassisId.Value);
                case AST.LldpChassisIdType.PortComponent:
                    return LldpChassisId.PortComponent(chassisId.Value);
                case AST.LldpChassisIdType.MacAddress:
                    return LldpChassisId.MacAddress(chassisId.Value);
                case AST.LldpChassisIdType.NetworkAddress:
                    return LldpChassisId.NetworkAddress(chassisId.Value);
                case AST.LldpChassisIdType.InterfaceName:
                    return LldpChassisId.InterfaceName(chassisId.Value);
                case AST.LldpChassisIdType.ChassisComponent:
                    return LldpChassisId.ChassisComponent(chassisId.Value);
                case AST.LldpChassisIdType.LocallyAssigned:
                    return LldpChassisId.LocallyAssigned(chassisId.Value);
                default:
                    throw new ArgumentException(string.Format("Unknown LLDP chassis id type: {0}", chassisId.Type), "chassisId");
            }
        }

        /// <summary>
        /// The port name comes from Description, and the physical layer is always EthernetCopper.
        /// The vendor factory takes IsManuallyAdded before PortNumber, which is the reverse of the
        /// OEM and unknown factories.
        /// </summary>
        private IVendorPort ToModel(IVendorPortFactory vendorPortFactory, AST.Port source)
        {
            var portName = PortNameParser.ParseSingleTaldeVik4xPort(source.Description, PortType.Ethernet);
            return vendorPortFactory.Create(portName, portName.Type, ToModel(source.LldpPortId), source.IsManuallyAdded, source.PortNumber, PhysicalLayer.EthernetCopper, source.InterfaceIndex);
        }

        /// <summary>
        /// PortNumber comes before IsManuallyAdded here, unlike in the vendor factory call.
        /// </summary>
        private IOemPort ToModel(IOemPortFactory oemPortFactory, AST.Port source)
        {
            var portName = PortNameParser.ParseSingleTaldeVik4xPort(source.Description, PortType.Ethernet);
            return oemPortFactory.Create(portName, portName.Type, ToModel(source.LldpPortId), source.PortNumber, source.IsManuallyAdded,
                PhysicalLayer.EthernetCopper, source.InterfaceIndex);
        }

        /// <summary>
        /// Same argument order as the OEM overload; the LLDP port id is converted by the overload
        /// below.
        /// </summary>
        private IUnknownPort ToModel(IUnknownPortFactory unknownPortFactory, AST.Port source)
        {
            var portName = PortNameParser.ParseSingleTaldeVik4xPort(source.Description, PortType.Ethernet);
            return unknownPortFactory.Create(portName, portName.Type, ToModel(source.LldpPortId), source.PortNumber, source.IsManuallyAdded, PhysicalLayer.EthernetCopper,
                source.InterfaceIndex);
        }

        /// <summary>
        /// Maps each AST port id type to the LldpPortId factory of the same name. As with chassis
        /// ids, a numeric Type outside the named values reaches the default branch and throws
        /// ArgumentException.
        /// </summary>
        private LldpPortId ToModel(AST.LldpPortId lldpPortId)
        {
            switch (lldpPortId.Type)
            {
                case AST.LldpPortIdType.Reserved:
                    return LldpPortId.Reserved(lldpPortId.Value);
                case AST.LldpPortIdType.InterfaceAlias:
                    return LldpPortId.InterfaceAlias(lldpPortId.Value);
                case AST.LldpPortIdType.PortComponent:
                    return LldpPortId.PortComponent(lldpPortId.Value);
                case AST.LldpPortIdType.MacAddress:
                    return LldpPortId.MacAddress(lldpPortId.Value);
                case AST.LldpPortIdType.NetworkAddress:
                    return LldpPortId.NetworkAddress(lldpPortId.Value);
                case AST.LldpPortIdType.InterfaceName:
                    return LldpPortId.InterfaceName(lldpPortId.Value);
                case AST.LldpPortIdType.AgentCircuitId:
                    return LldpPortId.AgentCircuitId(lldpPortId.Value);
                case AST.LldpPortIdType.LocallyAssigned:
                    return LldpPortId.LocallyAssigned(lldpPortId.Value);
                default:
                    throw new ArgumentException(string.Format("Unknown LLDP port id type: {0}", lldpPortId.Type), "lldpPortId");
            }
        }
    }
}
