/*
 * Reads a project XML document in the 1.4 layout and builds the live project model in two passes.
 * Parse walks the Project root into AST records (settings, devices with ports, VLANs, LLDP ids and
 * a backup baseline, connections and layout positions), then ToModel creates model objects through
 * the injected factories. Device conversion fills one port map keyed by file port id, and
 * connections are resolved against it only after every device exists. Encrypted values are Base64
 * AES ciphertext decrypted with the static key and IV declared at the end of the class. Saving in
 * this layout is not supported.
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
using DorroZa.DataAccess.Projects.Service.Parsers.Version_1_4.AST;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using Connection = DorroZa.DataAccess.Projects.Service.Parsers.Version_1_4.AST.Connection;
using DeviceBaseline = DorroZa.DataAccess.Projects.Service.Parsers.Version_1_4.AST.DeviceBaseline;
using LldpChassisIdType = DorroZa.DataAccess.Projects.Service.Parsers.Version_1_4.AST.LldpChassisIdType;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_4
{
    /// <summary>
    /// Keeps no per-parse state, only the injected factories, so one instance can parse many
    /// documents; everything built during a parse travels through locals and parameters between the
    /// private methods.
    /// </summary>
    public class Parser : IProjectParser
    {
        /// <summary>
        /// Node factories are selected by the device classification in ToModel(Device, ...), while
        /// the port factories are handed explicitly to the matching port overloads.
        /// </summary>
        private readonly IProjectFactory m_projectFactory;
        private readonly IVendorDeviceNodeFactory m_vendorDeviceNodeFactory;
        private readonly IVendorPortFactory m_vendorPortFactory;
        private readonly IOemDeviceNodeFactory m_oemDeviceNodeFactory;
        private readonly IOemPortFactory m_oemPortFactory;
        private readonly IDorroZaNodeFactory m_dorroZaNodeFactory;
        private readonly IUnknownDeviceNodeFactory m_unknownDeviceNodeFactory;
        /// <summary>
        /// Only used for connections where one of the two port ids is not in the port map; the
        /// known port's device is then linked to the single DorroZa node.
        /// </summary>
        private readonly IDorroZaConnectionFactory m_dorroZaConnectionFactory;
        private readonly IUnknownPortFactory m_unknownPortFactory;

        /// <summary>
        /// Every dependency is required; a null throws ArgumentNullException naming the parameter,
        /// so no parser can exist with a missing factory.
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

            this.m_projectFactory = projectFactory;
            this.m_vendorDeviceNodeFactory = vendorDeviceNodeFactory;
            this.m_vendorPortFactory = vendorPortFactory;
            this.m_oemDeviceNodeFactory = oemDeviceNodeFactory;
            this.m_oemPortFactory = oemPortFactory;
            this.m_dorroZaNodeFactory = dorroZaNodeFactory;
            this.m_unknownDeviceNodeFactory = unknownDeviceNodeFactory;
            this.m_dorroZaConnectionFactory = dorroZaConnectionFactory;
            this.m_unknownPortFactory = unknownPortFactory;
        }

        /// <summary>
        /// Accepts only a non-null document whose root element is named exactly Project in no
        /// namespace; anything else throws before any element is read. workingDirectory is not
        /// validated and is passed through to the project factory.
        /// </summary>
        public IProject Parse(string workingDirectory, XDocument document)
        {
            if (document == null)
                throw new ArgumentNullException("document");

            if (document.Root == null || document.Root.Name != "Project")
                throw new ArgumentException("Invalid project - Project root tag is missing.");

            // The Parse helpers are lazy iterators, so these ToList and ToDictionary calls do the
            // actual XML reading and surface any FileLoadException or format error. ToDictionary
            // throws ArgumentException when two Device elements share an Id or two Position
            // elements share a Node, so both must be unique.
            var ast = new AST.Project
            {
                Settings = ParseProjectSettings(document.Root).ToList(),
                Devices = ParseDevices(document.Root).ToDictionary(kvp => kvp.Key, kvp => kvp.Value),
                Connections = ParseConnections(document.Root).ToList(),
                Layouts = ParseLayout(document.Root).ToDictionary(kvp => kvp.Key, kvp => kvp.Value)
            };

            // Reading is complete before the first factory call, so a bad element anywhere in the
            // file ends the load before any model object exists.
            return ToModel(workingDirectory, ast);
        }

        public XDocument Serialize(IProject project)
        {
            // Any call throws NotSupportedException; this parser only loads.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Base64-decodes cipherText, decrypts it with AES using the static key and IV under
        /// AesManaged's default CBC mode and PKCS7 padding, reads the bytes as text and converts
        /// them to T with ValueParser. Invalid Base64 throws FormatException, data that does not
        /// decrypt cleanly throws CryptographicException, and a null input throws from
        /// Convert.FromBase64String, so callers test for null first.
        /// </summary>
        private T DecryptValue<T>(string cipherText)
        {
            using (var rijndael = new AesManaged())
            using (var transform = rijndael.CreateDecryptor(s_cryptoKey, s_cryptoInitializationVector))
            using (var reader = new MemoryStream(Convert.FromBase64String(cipherText)))
            using (var cryptoStream = new CryptoStream(reader, transform, CryptoStreamMode.Read))
            using (var cryptoReader = new StreamReader(cryptoStream))
            {
                // StreamReader with no explicit encoding decodes the plaintext as UTF-8, honouring
                // a byte order mark if present.
                var plainText = cryptoReader.ReadToEnd();
                // The cast needs ValueParser to return an object of type T; every caller in this
                // class asks for string.
                return (T)ValueParser.Parse(plainText, typeof(T));
            }
        }

        /// <summary>
        /// Yields one Connection per Connection child and nothing when the Connections element is
        /// missing. Port1 and Port2 are file port ids that only resolve later against the map built
        /// from device ports.
        /// </summary>
        private IEnumerable<Connection> ParseConnections(XElement projectElement)
        {
            var connectionsElement = projectElement.Element("Connections");
            if (connectionsElement != null)
            {
                foreach (var connectionElement in connectionsElement.Elements("Connection"))
                {
                    yield return new Connection
                    {
                        Port1Id = connectionElement.GetAttributeValue<int>("Port1"),
                        Port2Id = connectionElement.GetAttributeValue<int>("Port2"),
                        Up = connectionElement.GetAttributeValue<bool>("Up")
                    };
                }
            }
        }

        /// <summary>
        /// Maps the Node attribute, which matches a Device Id, to an X and Y position; every device
        /// must have one, and positions for unknown node ids are never used.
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
                        new Layout
                        {
                            X = positionElement.GetAttributeValue<int>("X"),
                            Y = positionElement.GetAttributeValue<int>("Y")
                        });
                }
            }
        }

        /// <summary>
        /// A missing Devices element yields an empty sequence and therefore a project without
        /// nodes; each Device child becomes an id and record pair through ParseDevice.
        /// </summary>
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
        /// Keys the device by its Id attribute and reads nearly every field as optional, leaving
        /// null when the child element is absent; Active alone defaults to true. SnmpReadCommunity
        /// and AdminPassword are decrypted when present and become the empty string, not null, when
        /// absent, which is what lets the project-wide admin password fill them later. Baseline is
        /// read from the Baseline child element.
        /// </summary>
        private KeyValuePair<int, Device> ParseDevice(XElement deviceElement)
        {
            return new KeyValuePair<int, Device>(
                deviceElement.GetAttributeValue<int>("Id"),
                new Device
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
                    SnmpReadCommunity = deviceElement.GetOptionalElementValue<string>("SnmpReadCommunity") != null ? DecryptValue<string>(deviceElement.GetOptionalElementValue<string>("SnmpReadCommunity")) : "",
                    AdminPassword = deviceElement.GetOptionalElementValue<string>("AdminPassword") != null ? DecryptValue<string>(deviceElement.GetOptionalElementValue<string>("AdminPassword")) : "",
                    Ports = ParsePorts(deviceElement).ToDictionary(kvp => kvp.Key, kvp => kvp.Value),
                    LldpChassisId = ParseLldpChassisId(deviceElement),
                    VlanIds = ParseVlans(deviceElement).ToDictionary(kvp => kvp.Key, kvp => kvp.Value),
                    Baseline = ParseDeviceBaseline(deviceElement.Element("Baseline"))
                });
        }

        /// <summary>
        /// Always returns a DeviceBaseline, even for a device without a Baseline element, so
        /// ToModel can read source.Baseline.BackupBaseline without a null test. A missing Baseline
        /// element and a missing BackupBaseline child both give null, and the text is stored as is,
        /// neither decrypted nor parsed.
        /// </summary>
        private DeviceBaseline ParseDeviceBaseline(XElement deviceBaselineElement)
        {
            return new DeviceBaseline
            {
                BackupBaseline = deviceBaselineElement != null ? deviceBaselineElement.GetOptionalElementValue<string>("BackupBaseline") : null
            };
        }

        /// <summary>
        /// The chassis id is optional, and no LldpChassisId element gives null and so a null
        /// ChassisId on the node. When present, its Type attribute is required and parsed ignoring
        /// case; an unknown name throws ArgumentException from Enum.Parse. Value is the element's
        /// full text content.
        /// </summary>
        private AST.LldpChassisId ParseLldpChassisId(XElement deviceElement)
        {
            var chassisIdElement = deviceElement.Element("LldpChassisId");
            if (chassisIdElement == null)
                return null;

            var typeAttribute = chassisIdElement.Attribute("Type");
            if (typeAttribute == null)
                throw new FileLoadException($"Element '{chassisIdElement.GetElementPath()}' does not have the Type attribute.");

            return new AST.LldpChassisId
            {
                Type = (LldpChassisIdType)Enum.Parse(typeof(LldpChassisIdType), typeAttribute.Value, true),
                Value = chassisIdElement.Value
            };
        }

        /// <summary>
        /// Yields Id to VlanId pairs from the Vlans element, or nothing when it is missing; only
        /// the values reach the model, but ParseDevice's ToDictionary still needs the Ids unique
        /// per device.
        /// </summary>
        private IEnumerable<KeyValuePair<int, int>> ParseVlans(XElement deviceElement)
        {
            var vlansElement = deviceElement.Element("Vlans");
            if (vlansElement != null)
            {
                foreach (var vlanElement in vlansElement.Elements("Vlan"))
                {
                    yield return ParseVlan(vlanElement);
                }
            }
        }

        /// <summary>
        /// Example: a Vlan with Id 2 and VlanId child 100 yields (2, 100) and the device later gets
        /// VLAN 100; a Vlan without a VlanId child yields 0.
        /// </summary>
        private KeyValuePair<int, int> ParseVlan(XElement vlanElement)
        {
            return new KeyValuePair<int, int>(
                vlanElement.GetAttributeValue<int>("Id"),
                vlanElement.GetElementValue<int>("VlanId", 0));
        }

        /// <summary>
        /// ToDictionary here only enforces unique port Ids within a device; ToModel then puts every
        /// port of every device in one map, where a repeated id throws.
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

        /// <summary>
        /// Every port needs an LldpPortId, so ParseLldpPortId throws for a port without one.
        /// PortNumber and InterfaceIndex default to 0 and IsManuallyAdded to false when absent;
        /// Description later drives the port name and type.
        /// </summary>
        private KeyValuePair<int, AST.Port> ParsePort(XElement portElement)
        {
            return new KeyValuePair<int, AST.Port>(
                portElement.GetAttributeValue<int>("Id"),
                new AST.Port
                {
                    LldpPortId = ParseLldpPortId(portElement),
                    Description = portElement.GetOptionalElementValue<string>("Description"),
                    Type = portElement.GetOptionalElementValue<string>("Type"),
                    Speed = portElement.GetOptionalElementValue<string>("Speed"),
                    Duplex = portElement.GetOptionalElementValue<string>("Duplex"),
                    PortNumber = portElement.GetElementValue<int>("PortNumber", 0),
                    InterfaceIndex = portElement.GetElementValue<int>("InterfaceIndex", 0),
                    IsManuallyAdded = portElement.GetOptionalElementValue<bool>("IsManuallyAdded", false)
                });
        }

        /// <summary>
        /// The LldpPortId element and its Type attribute are both required, and each absence throws
        /// FileLoadException carrying the element path. Type is parsed ignoring case; an unknown
        /// name throws ArgumentException, while a numeric string such as "42" passes here and is
        /// only rejected by the switch in ToModel(AST.LldpPortId).
        /// </summary>
        private AST.LldpPortId ParseLldpPortId(XElement portElement)
        {
            var lldpPortElement = portElement.Element("LldpPortId");
            if (lldpPortElement == null)
                throw new FileLoadException($"Element '{portElement.GetElementPath()}' does not have the LldpPortId subelement.");

            var typeAttribute = lldpPortElement.Attribute("Type");
            if (typeAttribute == null)
                throw new FileLoadException($"Element '{lldpPortElement.GetElementPath()}' does not have the Type attribute.");

            return new AST.LldpPortId
            {
                Type = (LldpPortIdType)Enum.Parse(typeof(LldpPortIdType), typeAttribute.Value, true),
                Value = lldpPortElement.Value
            };
        }

        /// <summary>
        /// Each Setting needs a Name and either a Value or an EncryptedValue. With both, the plain
        /// Value is taken and nothing is decrypted; with neither, FileLoadException stops the load.
        /// Repeated names are all yielded, so the last one wins in ToProjectSettings.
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

                    if (value == null && encryptedValue == null)
                        throw new FileLoadException($"Element '{settingElement.GetElementPath()}' has neither the 'Value' attribute nor the 'EncryptedValue' attribute.");

                    yield return new Setting
                    {
                        Name = name,
                        Value = value ?? DecryptValue<string>(encryptedValue)
                    };
                }
            }
        }

        /// <summary>
        /// Runs in a fixed order: settings first (which return the project admin password), then
        /// every device at its position, then the admin password fallback, and connections last,
        /// because they need every port already present in modelPortMemory.
        /// </summary>
        private IProject ToModel(string workingDirectory, AST.Project source)
        {
            string projectAdminPassword;
            var project = m_projectFactory.Create(workingDirectory, ToProjectSettings(source.Settings, out projectAdminPassword));

            // Maps file port ids to the model ports created for them. Only OEM, vendor and unknown
            // devices add to it, so a connection naming a port of the DorroZa device finds nothing
            // here.
            var modelPortMemory = new Dictionary<int, IPort>();
            foreach (var deviceKvp in source.Devices)
            {
                Layout sourceLayout;
                // A device without a matching Position element aborts the whole load with its id
                // in the message.
                if (!source.Layouts.TryGetValue(deviceKvp.Key, out sourceLayout))
                    throw new FileLoadException($"Node with id = {deviceKvp.Key} is missing layout information.");

                project.PhysicalNetwork.AddOrUpdateNode(ToModel(deviceKvp.Value, sourceLayout, modelPortMemory, project.PhysicalNetwork), false);
            }

            // The project AdminPassword setting is only a default: it goes into device nodes whose
            // own password is null or empty. Example: project password "abc" with devices holding
            // no password and "xyz" ends with "abc" and "xyz".
            if (!String.IsNullOrEmpty(projectAdminPassword))
            {
                foreach (var deviceNode in project.PhysicalNetwork.Nodes.OfType<IDeviceNode>())
                {
                    if (String.IsNullOrEmpty(deviceNode.AdminPassword))
                        deviceNode.AdminPassword = projectAdminPassword;
                }
            }

            // Both ports known gives a port-to-port link carrying Up; exactly one unknown id
            // treats that end as the DorroZa node and links the known port's device to it without
            // using Up; both unknown fails the load. Example: Port1 = 900 absent and Port2 = 12
            // present gives a DorroZa connection through port 12.
            foreach (var connection in source.Connections)
            {
                // ContainsKey runs first, so FindPort cannot throw on this path; an unknown id
                // simply becomes null.
                var port1 = modelPortMemory.ContainsKey(connection.Port1Id) ? FindPort(connection.Port1Id, modelPortMemory) : null;
                var port2 = modelPortMemory.ContainsKey(connection.Port2Id) ? FindPort(connection.Port2Id, modelPortMemory) : null;

                if (port1 == null && port2 == null)
                    throw new FileLoadException($"Invalid connection between non existing ports {connection.Port1Id} and {connection.Port2Id}");

                // Single() needs exactly one DorroZa node and throws InvalidOperationException for
                // none or several, so a file with a one-sided connection must contain exactly one
                // device whose Family is DorroZa and whose Model does not start with MRD or ADSL.
                if (port1 == null)
                {
                    project.PhysicalNetwork.AddConnection(m_dorroZaConnectionFactory.Create(project.PhysicalNetwork.Nodes.OfType<IDorroZaNode>().Single(), port2.Device, port2));
                }
                else if (port2 == null)
                {
                    project.PhysicalNetwork.AddConnection(m_dorroZaConnectionFactory.Create(project.PhysicalNetwork.Nodes.OfType<IDorroZaNode>().Single(), port1.Device, port1));
                }
                else
                {
                    project.PhysicalNetwork.AddPortConnection(connection.Up, port1, port2);
                }
            }

            return project;
        }

        /// <summary>
        /// Starts from defaults and replaces one for each recognised name, compared ignoring case;
        /// unknown names are skipped and a repeated name keeps its last value. Values go through
        /// the framework Parse methods, so malformed text throws FormatException and aborts the
        /// load. AdminPassword is returned through the out parameter, not stored in the settings.
        /// </summary>
        private IProjectSettings ToProjectSettings(IList<Setting> settings, out string adminPassword)
        {
            adminPassword = "";
            var autoUpdateSNMP = false;
            var snmpReadCommunity = "";
            // Without a ScheduledBackupStartTime setting the start time is the moment of loading.
            var scheduledBackupStartTime = DateTime.Now;
            var scheduledBackupInterval = TimeSpan.Zero;
            var isScheduledBackupEnabled = false;
            var firmwareUpgradeRetryCount = FirmwareUpgradeSettings.DefaultRetryCount;
            var firmwareUpgradeNetworkStabilizationTime = FirmwareUpgradeSettings.DefaultNetworkStabilizationTime;
            var showHostnameAndLocation = false;
            var snmpAutoRefreshIntervalInSeconds = 0;
            var alarmMonitoringSettings = new AlarmMonitoringSettings();

            // ScheduledBackupStartTime and AlarmCacheExpirationTime parse with the invariant
            // culture, while the other TimeSpan values use TimeSpan.Parse with the current
            // culture; "00:05:00" reads as five minutes either way.
            foreach (var setting in settings)
            {
                if (setting.Name.Equals("AdminPassword", StringComparison.OrdinalIgnoreCase))
                    adminPassword = setting.Value;
                else if (setting.Name.Equals("AutoUpdateSNMP", StringComparison.OrdinalIgnoreCase))
                    autoUpdateSNMP = bool.Parse(setting.Value);
                else if (setting.Name.Equals("SnmpReadCommunity", StringComparison.OrdinalIgnoreCase))
                    snmpReadCommunity = setting.Value;
                else if (setting.Name.Equals("ScheduledBackupStartTime", StringComparison.OrdinalIgnoreCase))
                    scheduledBackupStartTime = DateTime.Parse(setting.Value, CultureInfo.InvariantCulture);
                else if (setting.Name.Equals("ScheduledBackupInterval", StringComparison.OrdinalIgnoreCase))
                    scheduledBackupInterval = TimeSpan.Parse(setting.Value);
                else if (setting.Name.Equals("ScheduledBackupEnabled", StringComparison.OrdinalIgnoreCase))
                    isScheduledBackupEnabled = bool.Parse(setting.Value);
                else if (setting.Name.Equals("FirmwareUpgradeRetryCount", StringComparison.OrdinalIgnoreCase))
                    firmwareUpgradeRetryCount = int.Parse(setting.Value);
                else if (setting.Name.Equals("FirmwareUpgradeNetworkStabilizationTime", StringComparison.OrdinalIgnoreCase))
                    firmwareUpgradeNetworkStabilizationTime = TimeSpan.Parse(setting.Value);
                else if (setting.Name.Equals("ShowHostnameAndLocation", StringComparison.OrdinalIgnoreCase))
                    showHostnameAndLocation = bool.Parse(setting.Value);
                else if (setting.Name.Equals("SnmpAutoRefreshInterval", StringComparison.OrdinalIgnoreCase))
                    snmpAutoRefreshIntervalInSeconds = int.Parse(setting.Value);
                else if (setting.Name.Equals("AlarmMonitoringEnabled", StringComparison.OrdinalIgnoreCase))
                    alarmMonitoringSettings.Enabled = bool.Parse(setting.Value);
                else if (setting.Name.Equals("ShouldCombineLinkAndFrntDownAlarms", StringComparison.OrdinalIgnoreCase))
                    alarmMonitoringSettings.ShouldCombineLinkAndFrntDownAlarms = bool.Parse(setting.Value);
                else if (setting.Name.Equals("AlarmEventLoggingEnabled", StringComparison.OrdinalIgnoreCase))
                    alarmMonitoringSettings.EventLogging.Enabled = bool.Parse(setting.Value);
                else if (setting.Name.Equals("AlarmEventLinesPerCsvFile", StringComparison.OrdinalIgnoreCase))
                    alarmMonitoringSettings.EventLogging.LinesPerCsvFile = int.Parse(setting.Value);
                else if (setting.Name.Equals("AlarmEventExportDirectoryPath", StringComparison.OrdinalIgnoreCase))
                    alarmMonitoringSettings.EventLogging.ExportDirectoryPath = setting.Value;
                else if (setting.Name.Equals("AlarmCacheExpirationTime", StringComparison.OrdinalIgnoreCase))
                    alarmMonitoringSettings.CacheExpirationTime = TimeSpan.Parse(setting.Value, CultureInfo.InvariantCulture);
            }

            // autoDiscoverUnits and the syslog settings (disabled, 2000 retained lines) are fixed
            // here because the loop reads no setting for them, so every project loaded through
            // this parser gets the same values.
            return new ProjectSettings(
                snmpReadCommunity, 
                autoUpdateSNMP, 
                scheduledBackupStartTime, 
                scheduledBackupInterval, 
                isScheduledBackupEnabled, 
                new FirmwareUpgradeSettings(firmwareUpgradeRetryCount, firmwareUpgradeNetworkStabilizationTime),
                showHostnameAndLocation,
                snmpAutoRefreshIntervalInSeconds,
                alarmMonitoringSettings,
                autoDiscoverUnits: false,
                syslogSettings: new SyslogSettings { IsEnabled = false, LineRetainCount = 2000 });
        }

        /// <summary>
        /// Returns the model port recorded for a file port id, or throws FileLoadException naming
        /// the id when none exists.
        /// </summary>
        private IPort FindPort(int portId, IDictionary<int, IPort> modelPortMemory)
        {
            IPort result;
            if (!modelPortMemory.TryGetValue(portId, out result))
                throw new FileLoadException($"Connection reference to port {portId} is invalid. There is no such port.");

            return result;
        }

        /// <summary>
        /// Builds one model node from a device record and its layout, adding each of its ports to
        /// modelPortMemory on the way. Ports are built before the node because the OEM, vendor and
        /// unknown node factories all take the finished port list.
        /// </summary>
        private INetworkNode ToModel(
            Device source,
            Layout sourceLayout,
            IDictionary<int, IPort> modelPortMemory,
            INetwork network)
        {
            // Computed up front but only consulted after the model-prefix test, so it decides the
            // node kind only for devices whose Model does not start with MRD or ADSL.
            var isDorroZaNode = string.Equals(source.Family, "DorroZa", StringComparison.OrdinalIgnoreCase);

            INetworkNode result;
            // Order of tests: Model starting with MRD or ADSL in any case gives an OEM node, then
            // Family DorroZa gives the DorroZa node, then any non-null Model gives a vendor node,
            // else an unknown node. Example: Family "dorroza" with Model "ADSL2" becomes OEM,
            // while the same family with no Model becomes the DorroZa node.
            if (source.Model != null && (source.Model.StartsWith("MRD", StringComparison.OrdinalIgnoreCase)
                || source.Model.StartsWith("ADSL", StringComparison.OrdinalIgnoreCase)))
            {
                var ports = new List<IOemPort>();
                foreach (var portKvp in source.Ports)
                {
                    var modelPort = ToModel(m_oemPortFactory, portKvp.Value);
                    // Dictionary.Add throws ArgumentException if another device already registered
                    // this port id, which makes port ids unique across the whole file.
                    modelPortMemory.Add(portKvp.Key, modelPort);
                    ports.Add(modelPort);
                }

                var modelOemDeviceNode = m_oemDeviceNodeFactory.Create(network, ports);
                modelOemDeviceNode.ScannedNetwork = source.ScannedNetwork;
                modelOemDeviceNode.ScannedNetworkMask = source.ScannedNetworkMask;
                modelOemDeviceNode.ChassisId = source.LldpChassisId == null ? null : ToModel(source.LldpChassisId);
                modelOemDeviceNode.IPAddress = source.IP;
                modelOemDeviceNode.ArpMAC = source.ArpMAC;
                modelOemDeviceNode.DefaultGateway = source.DefaultGateway;
                modelOemDeviceNode.Family = source.Family;
                modelOemDeviceNode.Model = source.Model;
                modelOemDeviceNode.FirmwareVersion = source.Firmware == null ? null : Common.Version.Parse(source.Firmware);
                modelOemDeviceNode.SerialNumber = source.SerialNumber;
                modelOemDeviceNode.Hostname = source.Hostname;
                modelOemDeviceNode.Location = source.Location;
                modelOemDeviceNode.Netmask = source.Netmask;
                modelOemDeviceNode.SnmpReadCommunity = source.SnmpReadCommunity;
                modelOemDeviceNode.AdminPassword = source.AdminPassword;
                // Baseline is copied for OEM and vendor nodes only; the unknown-node branch below
                // never sets it.
                modelOemDeviceNode.Baseline.BackupBaseline = source.Baseline.BackupBaseline;
                foreach (var vlanId in source.VlanIds)
                {
                    modelOemDeviceNode.VlanIds.Add(vlanId.Value);
                }

                result = modelOemDeviceNode;
            }
            else if (isDorroZaNode)
            {
                // The DorroZa node is created from the network alone: the file's ports, addresses,
                // credentials, VLANs and baseline for it are not applied, and none of its port ids
                // enter modelPortMemory.
                var modelDorroZaNode = m_dorroZaNodeFactory.Create(network);
                result = modelDorroZaNode;
            }
            else if (source.Model != null)
            {
                // Vendor nodes are the only kind that also receive a backup firmware version and
                // an FRNT mode.
                var ports = new List<IVendorPort>();
                foreach (var portKvp in source.Ports)
                {
                    var modelPort = ToModel(m_vendorPortFactory, portKvp.Value);
                    modelPortMemory.Add(portKvp.Key, modelPort);
                    ports.Add(modelPort);
                }

                var modelVendorDeviceNode = m_vendorDeviceNodeFactory.Create(network, ports);
                modelVendorDeviceNode.ScannedNetwork = source.ScannedNetwork;
                modelVendorDeviceNode.ScannedNetworkMask = source.ScannedNetworkMask;
                modelVendorDeviceNode.ChassisId = source.LldpChassisId == null ? null : ToModel(source.LldpChassisId);
                modelVendorDeviceNode.IPAddress = source.IP;
                modelVendorDeviceNode.ArpMAC = source.ArpMAC;
                modelVendorDeviceNode.DefaultGateway = source.DefaultGateway;
                modelVendorDeviceNode.Family = source.Family;
                modelVendorDeviceNode.Model = source.Model;
                modelVendorDeviceNode.FirmwareVersion = source.Firmware == null ? null : Common.Version.Parse(source.Firmware);
                modelVendorDeviceNode.FirmwareBackupVersion = source.BackupFirmware == null ? null : Common.Version.Parse(source.BackupFirmware);
                modelVendorDeviceNode.SerialNumber = source.SerialNumber;
                // A missing or unrecognised FRNT value becomes FrntMode.None rather than failing
                // the load.
                modelVendorDeviceNode.FRNTMode = ParseFrntMode(source.FRNT);
                modelVendorDeviceNode.Hostname = source.Hostname;
                modelVendorDeviceNode.Location = source.Location;
                modelVendorDeviceNode.Netmask = source.Netmask;
                modelVendorDeviceNode.AdminPassword = source.AdminPassword;
                modelVendorDeviceNode.SnmpReadCommunity = source.SnmpReadCommunity;
                modelVendorDeviceNode.Baseline.BackupBaseline = source.Baseline.BackupBaseline;
                foreach (var vlanId in source.VlanIds)
                {
                    modelVendorDeviceNode.VlanIds.Add(vlanId.Value);
                }

                result = modelVendorDeviceNode;
            }
            else
            {
                // Unknown nodes get the same addresses, credentials and VLANs as the other kinds
                // but no backup firmware, FRNT mode or baseline.
                var ports = new List<IUnknownPort>();
                foreach (var portKvp in source.Ports)
                {
                    var modelPort = ToModel(m_unknownPortFactory, portKvp.Value);
                    modelPortMemory.Add(portKvp.Key, modelPort);
                    ports.Add(modelPort);
                }
                var modelUnknownDeviceNode = m_unknownDeviceNodeFactory.Create(network, ports);
                modelUnknownDeviceNode.ScannedNetwork = source.ScannedNetwork;
                modelUnknownDeviceNode.ScannedNetworkMask = source.ScannedNetworkMask;
                modelUnknownDeviceNode.ChassisId = source.LldpChassisId == null ? null : ToModel(source.LldpChassisId);
                modelUnknownDeviceNode.IPAddress = source.IP;
                modelUnknownDeviceNode.ArpMAC = source.ArpMAC;
                modelUnknownDeviceNode.DefaultGateway = source.DefaultGateway;
                modelUnknownDeviceNode.Family = source.Family;
                modelUnknownDeviceNode.Model = source.Model;
                modelUnknownDeviceNode.FirmwareVersion = source.Firmware == null ? null : Common.Version.Parse(source.Firmware);
                modelUnknownDeviceNode.SerialNumber = source.SerialNumber;
                modelUnknownDeviceNode.Hostname = source.Hostname;
                modelUnknownDeviceNode.Location = source.Location;
                modelUnknownDeviceNode.Netmask = source.Netmask;
                modelUnknownDeviceNode.AdminPassword = source.AdminPassword;
                modelUnknownDeviceNode.SnmpReadCommunity = source.SnmpReadCommunity;
                // Only the VLAN numbers are added; the file-side Id keys of the map are dropped.
                foreach (var vlanId in source.VlanIds)
                {
                    modelUnknownDeviceNode.VlanIds.Add(vlanId.Value);
                }

                result = modelUnknownDeviceNode;
            }

            // Position is applied to every node kind, the DorroZa node included, as a Point built
            // from the integer layout coordinates.
            if (sourceLayout != null)
                result.Position = new Point(sourceLayout.X, sourceLayout.Y);

            return result;
        }

        /// <summary>
        /// Tries the FrntMode member name first, case-sensitively, then the three FRNT_ spellings,
        /// and falls back to None for anything else, including null from a missing FRNT element.
        /// Enum.TryParse also accepts numeric text, so "7" returns the FrntMode with underlying
        /// value 7 even when no member has it. Examples: "Member" and "FRNT_MEMBER" both give
        /// Member, "member" gives None.
        /// </summary>
        private static FrntMode ParseFrntMode(string frntMode)
        {
            const string FrntModeFocalPoint = "FRNT_FOCAL_POINT";
            const string FrntModeMember = "FRNT_MEMBER";
            const string FrntModeDisabled = "FRNT_DISABLED";

            FrntMode result;
            if (Enum.TryParse(frntMode, out result))
                return result;

            if (frntMode == FrntModeFocalPoint)
                return FrntMode.FocalPoint;
            if (frntMode == FrntModeMember)
                return FrntMode.Member;
            if (frntMode == FrntModeDisabled)
                return FrntMode.Disabled;

            return FrntMode.None;
        }

        /// <summary>
        /// Maps each chassis-id type to the matching Common.LldpChassisId factory with the text
        /// value unchanged; the default branch is reached by numeric type strings outside the named
        /// members.
        /// </summary>
        private Common.LldpChassisId ToModel(AST.LldpChassisId chassisId)
        {
            switch (chassisId.Type)
            {
                case LldpChassisIdType.Reserved:
                    return Common.LldpChassisId.Reserved(chassisId.Value);
                case LldpChassisIdType.InterfaceAlias:
                    return Common.LldpChassisId.InterfaceAlias(chassisId.Value);
                case LldpChassisIdType.PortComponent:
                    return Common.LldpChassisId.PortComponent(chassisId.Value);
                case LldpChassisIdType.MacAddress:
                    return Common.LldpChassisId.MacAddress(chassisId.Value);
                case LldpChassisIdType.NetworkAddress:
                    return Common.LldpChassisId.NetworkAddress(chassisId.Value);
                case LldpChassisIdType.InterfaceName:
                    return Common.LldpChassisId.InterfaceName(chassisId.Value);
                case LldpChassisIdType.ChassisComponent:
                    return Common.LldpChassisId.ChassisComponent(chassisId.Value);
                case LldpChassisIdType.LocallyAssigned:
                    return Common.LldpChassisId.LocallyAssigned(chassisId.Value);
                default:
                    throw new ArgumentException(string.Format("Unknown LLDP chassis id type: {0}", chassisId.Type), "chassisId");
            }
        }

        /// <summary>
        /// PortNameParser.ParseSingleTaldeVik4xPort derives the name, and from it the type, from
        /// the Description with PortType.Ethernet; the physical layer is always
        /// PhysicalLayer.Unknown. This factory takes IsManuallyAdded before PortNumber, unlike the
        /// OEM and unknown port factories.
        /// </summary>
        private IVendorPort ToModel(IVendorPortFactory vendorPortFactory, AST.Port source)
        {
            var portName = PortNameParser.ParseSingleTaldeVik4xPort(source.Description, PortType.Ethernet);
            return vendorPortFactory.Create(
                portName,
                portName.Type,
                ToModel(source.LldpPortId),
                source.IsManuallyAdded,
                source.PortNumber,
                physicalLayer: PhysicalLayer.Unknown,
                interfaceIndex: source.InterfaceIndex);
        }

        /// <summary>
        /// Same conversion as the vendor overload, but the OEM factory takes PortNumber before
        /// IsManuallyAdded.
        /// </summary>
        private IOemPort ToModel(IOemPortFactory vendorPortFactory, AST.Port source)
        {
            var portName = PortNameParser.ParseSingleTaldeVik4xPort(source.Description, PortType.Ethernet);
            return vendorPortFactory.Create(
                portName,
                portName.Type,
                ToModel(source.LldpPortId),
                source.PortNumber,
                source.IsManuallyAdded,
                PhysicalLayer.Unknown,
                source.InterfaceIndex);
        }

        /// <summary>
        /// Same conversion again, for ports of devices with neither a Model nor the DorroZa family.
        /// </summary>
        private IUnknownPort ToModel(IUnknownPortFactory unknownPortFactory, AST.Port source)
        {
            var portName = PortNameParser.ParseSingleTaldeVik4xPort(source.Description, PortType.Ethernet);
            return unknownPortFactory.Create(
                portName,
                portName.Type,
                ToModel(source.LldpPortId),
                source.PortNumber,
                source.IsManuallyAdded,
                PhysicalLayer.Unknown,
                source.InterfaceIndex);
        }

        /// <summary>
        /// Maps each port-id type to the matching Common.LldpPortId factory; the port set has
        /// AgentCircuitId where the chassis set has ChassisComponent, and numeric type strings
        /// outside the named members land in the default branch.
        /// </summary>
        private Common.LldpPortId ToModel(AST.LldpPortId lldpPortId)
        {
            switch (lldpPortId.Type)
            {
                case LldpPortIdType.Reserved:
                    return Common.LldpPortId.Reserved(lldpPortId.Value);
                case LldpPortIdType.InterfaceAlias:
                    return Common.LldpPortId.InterfaceAlias(lldpPortId.Value);
                case LldpPortIdType.PortComponent:
                    return Common.LldpPortId.PortComponent(lldpPortId.Value);
                case LldpPortIdType.MacAddress:
                    return Common.LldpPortId.MacAddress(lldpPortId.Value);
                case LldpPortIdType.NetworkAddress:
                    return Common.LldpPortId.NetworkAddress(lldpPortId.Value);
                case LldpPortIdType.InterfaceName:
                    return Common.LldpPortId.InterfaceName(lldpPortId.Value);
                case LldpPortIdType.AgentCircuitId:
                    return Common.LldpPortId.AgentCircuitId(lldpPortId.Value);
                case LldpPortIdType.LocallyAssigned:
                    return Common.LldpPortId.LocallyAssigned(lldpPortId.Value);
                default:
                    throw new ArgumentException(string.Format("Unknown LLDP port id type: {0}", lldpPortId.Type), "lldpPortId");
            }
        }

        // Placeholder: 256-bit project file encryption key.
        private static readonly byte[] s_cryptoKey = new byte[32];

        // Placeholder: 128-bit project file initialization vector.
        private static readonly byte[] s_cryptoInitializationVector = new byte[16];
    }
}
