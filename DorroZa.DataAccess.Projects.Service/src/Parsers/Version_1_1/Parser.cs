/*
 * Reads an XML project document into an in-memory network project. Parse runs in two stages.
 * First, the lazy Parse* iterators read settings, devices with their ports, connections and layout
 * positions into AST objects. Then the ToModel overloads turn those objects into model nodes,
 * ports and connections using the injected factories. Encrypted values are decrypted while they
 * are read. A shared port-id dictionary filled while devices are built is how connections find
 * their ports, so devices must always be converted before connections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using AST = DorroZa.DataAccess.Projects.Service.Parsers.Version_1_1.AST;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_1
{
    /// <summary>
    /// Implements only the read side of IProjectParser; every model object it produces is obtained
    /// from one of the injected factories rather than constructed directly.
    /// </summary>
    public class Parser : IProjectParser
    {
        #region Fields
        /// <summary>
        /// One factory per model kind: the project, the three device node families (vendor, OEM,
        /// unknown) with their matching port types, the single DorroZa node, and DorroZa
        /// connections.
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
        #endregion

        #region Constructors
        /// <summary>
        /// Every dependency is required; the checks run in parameter order, so the first null one
        /// is the one named in the ArgumentNullException.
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

            // Fields are assigned only after all checks pass, so a half-initialised parser is
            // never produced.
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
        #endregion

        #region IProjectParser implementation
        /// <summary>
        /// Builds the whole AST eagerly before any model object is created. Malformed XML content
        /// therefore fails here, before the project factory is called. Errors surface as
        /// FileLoadException, FormatException or ArgumentException depending on which reader
        /// rejects the input.
        /// </summary>
        public IProject Parse(string workingDirectory, XDocument document)
        {
            if (document == null)
                throw new ArgumentNullException("document");

            // The root name is compared as an XName with no namespace, so a Project root in any
            // XML namespace is rejected too.
            if (document.Root == null || document.Root.Name != "Project")
                throw new ArgumentException("Invalid project - Project root tag is missing.");

            // ToList and ToDictionary force the lazy iterators to run now. ToDictionary throws
            // ArgumentException if two Device elements share an Id or two Position elements share
            // a Node, so duplicate ids never reach ToModel.
            AST.Project project = new AST.Project
            {
                Settings = ParseProjectSettings(document.Root).ToList(),
                Devices = ParseDevices(document.Root).ToDictionary(kvp => kvp.Key, kvp => kvp.Value),
                Connections = ParseConnections(document.Root).ToList(),
                Layouts = ParseLayout(document.Root).ToDictionary(kvp => kvp.Key, kvp => kvp.Value)
            };

            // workingDirectory is not checked here; it is handed unchanged to the project factory.
            return ToModel(workingDirectory, project);
        }

        public XDocument Serialize(IProject project)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Private members
        /// <summary>
        /// Turns a Base64 attribute or element text into a typed value. The text is Base64-decoded,
        /// then AES-decrypted through a CryptoStream using the class's static key and IV. The
        /// plaintext is read as text and converted to T by ValueParser. Invalid Base64 raises
        /// FormatException, and a wrong key or corrupted data typically raises
        /// CryptographicException during the read. The stored value must have been encrypted with
        /// the same key, IV and AesManaged defaults (CBC mode, PKCS7 padding).
        /// </summary>
        private T DecryptValue<T>(string cipherText)
        {
            using (var algorithm = new System.Security.Cryptography.AesManaged())
            {
                using (var decryptor = algorithm.CreateDecryptor(s_cryptoKey, s_cryptoInitializationVector))
                {
                    using (var memoryStream = new System.IO.MemoryStream(Convert.FromBase64String(cipherText)))
                    {
                        // The CryptoStream is opened in Read mode so that decryption happens as
                        // the StreamReader pulls bytes; nothing is decrypted until ReadToEnd runs.
                        using (var cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, decryptor, System.Security.Cryptography.CryptoStreamMode.Read))
                        {
                            using (var reader = new System.IO.StreamReader(cryptoStream))
                            {
                                // ReadToEnd consumes the whole decrypted stream, including the
                                // final padded block, before ValueParser sees the string.
                                return (T)ValueParser.Parse(reader.ReadToEnd(), typeof(T));
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Yields nothing when the Connections element is absent, so a project without connections
        /// is valid. Port1 and Port2 hold file-level port ids that are resolved later against the
        /// port dictionary built in ToModel.
        /// </summary>
        private IEnumerable<AST.Connection> ParseConnections(XElement projectElement)
        {
            XElement connectionsElement = projectElement.Element("Connections");
            if (connectionsElement != null)
            {
                foreach (XElement connectionElement in connectionsElement.Elements("Connection"))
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
        /// Yields one position per Position element, keyed by the Node attribute, which must match
        /// a device Id. X and Y are read as short, so coordinates outside -32768..32767 cannot be
        /// represented.
        /// </summary>
        private IEnumerable<KeyValuePair<int, AST.Layout>> ParseLayout(XElement projectElement)
        {
            var layoutElement = projectElement.Element("Layout");
            if (layoutElement != null)
            {
                foreach (var positionElement in layoutElement.Elements("Position"))
                {
                    yield return new KeyValuePair<int, AST.Layout>(
                        positionElement.GetAttributeValue<int>("Node"),
                        new AST.Layout
                        {
                            X = positionElement.GetAttributeValue<short>("X"),
                            Y = positionElement.GetAttributeValue<short>("Y")
                        });
                }
            }
        }

        /// <summary>
        /// Lazy: each Device element is parsed only when the caller enumerates. Its ports and LLDP
        /// data are parsed fully at that point.
        /// </summary>
        private IEnumerable<KeyValuePair<int, AST.Device>> ParseDevices(XElement projectElement)
        {
            XElement devicesElement = projectElement.Element("Devices");
            if (devicesElement != null)
            {
                foreach (XElement deviceElement in devicesElement.Elements("Device"))
                {
                    yield return ParseDevice(deviceElement);
                }
            }
        }

        /// <summary>
        /// Pairs the device's Id with its AST. Every element except Ports and LldpChassisId is
        /// optional. Active defaults to true when absent.
        /// </summary>
        private KeyValuePair<int, AST.Device> ParseDevice(XElement deviceElement)
        {
            // SnmpReadCommunity and AdminPassword are stored encrypted and decrypted here. When
            // either element is missing the value becomes an empty string rather than null, which
            // is what later lets the project-wide admin password fill it in.
            return new KeyValuePair<int, AST.Device>(
                deviceElement.GetAttributeValue<int>("Id"),
                new AST.Device
                {
                    Active = deviceElement.GetElementValue("Active", true),
                    ScannedNetwork = deviceElement.GetOptionalElementValue<System.Net.IPAddress>("ScannedNetwork"),
                    ScannedNetworkMask = deviceElement.GetOptionalElementValue<System.Net.IPAddress>("ScannedNetworkMask"),
                    ArpMAC = deviceElement.GetOptionalElementValue<MacAddress>("ArpMAC"),
                    IP = deviceElement.GetOptionalElementValue<System.Net.IPAddress>("IP"),
                    Netmask = deviceElement.GetOptionalElementValue<System.Net.IPAddress>("Netmask"),
                    DefaultGateway = deviceElement.GetOptionalElementValue<System.Net.IPAddress>("DefaultGateway"),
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
                    LldpChassisId = ParseLldpChassisId(deviceElement)
                });
        }

        /// <summary>
        /// The chassis id is optional: a missing element yields null, and the device then gets a
        /// null ChassisId. A present element without Type is a load error.
        /// </summary>
        private AST.LldpChassisId ParseLldpChassisId(XElement deviceElement)
        {
            var lldpChassisIdElement = deviceElement.Element("LldpChassisId");
            if (lldpChassisIdElement == null)
                return null;

            var typeAttribute = lldpChassisIdElement.Attribute("Type");
            if (typeAttribute == null)
                throw new System.IO.FileLoadException(string.Format("Element '{0}' does not have the Type attribute.", lldpChassisIdElement.GetElementPath()));

            var lldpChassidId = new AST.LldpChassisId();
            // Enum.Parse ignores case, so "macaddress" and "MacAddress" both work. An unknown name
            // throws ArgumentException. A numeric string such as "99" is accepted and produces an
            // undefined value, which the chassis-id ToModel switch later rejects.
            lldpChassidId.Type = (AST.LldpChassisIdType)Enum.Parse(typeof(AST.LldpChassisIdType), typeAttribute.Value, true);
            // Value is the element's concatenated text content, with no trimming or validation at
            // this stage.
            lldpChassidId.Value = lldpChassisIdElement.Value;

            return lldpChassidId;
        }

        /// <summary>
        /// Yields nothing when Ports is absent, giving the device an empty port dictionary.
        /// </summary>
        private IEnumerable<KeyValuePair<int, AST.Port>> ParsePorts(XElement deviceElement)
        {
            XElement portsElement = deviceElement.Element("Ports");
            if (portsElement != null)
            {
                foreach (XElement portElement in portsElement.Elements("Port"))
                {
                    yield return ParsePort(portElement);
                }
            }
        }

        /// <summary>
        /// Port Ids are used both as dictionary keys within the device and, later, as keys in the
        /// project-wide port dictionary. They therefore have to be unique across all devices, not
        /// just within one.
        /// </summary>
        private KeyValuePair<int, AST.Port> ParsePort(XElement portElement)
        {
            // PortNumber and InterfaceIndex are read with 0 passed as the default; the text fields
            // stay null when their elements are absent.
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
                    InterfaceIndex = portElement.GetElementValue<int>("InterfaceIndex", 0)
                });
        }

        /// <summary>
        /// Unlike the chassis id, the LLDP port id is mandatory. Every Port element must have an
        /// LldpPortId child with a Type attribute, or loading fails with FileLoadException naming
        /// the element's path.
        /// </summary>
        private AST.LldpPortId ParseLldpPortId(XElement portElement)
        {
            var lldpPortIdElement = portElement.Element("LldpPortId");
            if (lldpPortIdElement == null)
                throw new System.IO.FileLoadException(string.Format("Element '{0}' does not have the LldpPortId subelement.", portElement.GetElementPath()));

            var typeAttribute = lldpPortIdElement.Attribute("Type");
            if (typeAttribute == null)
                throw new System.IO.FileLoadException(string.Format("Element '{0}' does not have the Type attribute.", lldpPortIdElement.GetElementPath()));

            var lldpPortId = new AST.LldpPortId();
            // Same case-insensitive parse as the chassis id type; numeric strings outside the enum
            // reach the default branch of the port-id ToModel switch.
            lldpPortId.Type = (AST.LldpPortIdType)Enum.Parse(typeof(AST.LldpPortIdType), typeAttribute.Value, true);
            lldpPortId.Value = lldpPortIdElement.Value;

            return lldpPortId;
        }

        /// <summary>
        /// Each Setting needs a Name plus a Value or an EncryptedValue. A setting with neither
        /// stops the load, since it cannot be given any value.
        /// </summary>
        private IEnumerable<AST.Setting> ParseProjectSettings(XElement projectElement)
        {
            XElement settingsElement = projectElement.Element("Settings");
            if (settingsElement != null)
            {
                foreach (XElement settingElement in settingsElement.Elements("Setting"))
                {
                    // Name is read with the non-optional accessor, unlike the two value attributes
                    // below.
                    string name = settingElement.GetAttributeValue<string>("Name");
                    string value = settingElement.GetOptionalAttributeValue<string>("Value");
                    string encryptedValue = settingElement.GetOptionalAttributeValue<string>("EncryptedValue");

                    if (value == null && encryptedValue == null)
                        throw new System.IO.FileLoadException(string.Format("Element '{0}' has neither the 'Value' attribute nor the 'EncryptedValue' attribute.", settingElement.GetElementPath()));

                    // The plain Value wins. Because ?? only evaluates its right side when Value is
                    // null, EncryptedValue is decrypted only when no plain Value exists. With
                    // Value="x" and EncryptedValue present, the result is "x" and nothing is
                    // decrypted.
                    yield return new AST.Setting { Name = name, Value = value ?? DecryptValue<string>(encryptedValue) };
                }
            }
        }

        /// <summary>
        /// Creates the project from its settings first, so that its PhysicalNetwork exists. Then it
        /// adds every device node, applies the global admin password, and finally wires
        /// connections. Connections rely on the port dictionary and on the nodes already being in
        /// the network, so this order has to be kept.
        /// </summary>
        private IProject ToModel(string workingDirectory, AST.Project source)
        {
            // Filled by ToProjectSettings from the AdminPassword setting; it is an empty string
            // when that setting is absent.
            string adminPassword;
            IProject project = m_projectFactory.Create(
                workingDirectory,
                ToProjectSettings(source.Settings, out adminPassword));

            // Maps file port ids to the model ports created for them. The device ToModel overload
            // fills it as a side effect and the connection loop below reads it. Dictionary.Add
            // throws ArgumentException if two devices declare the same port Id.
            IDictionary<int, IPort> modelPortMemory = new Dictionary<int, IPort>();
            foreach (var item in source.Devices)
            {
                AST.Layout deviceLayout;
                // Every device must have a layout position, or the load fails. Extra positions for
                // unknown node ids are silently ignored.
                if (!source.Layouts.TryGetValue(item.Key, out deviceLayout))
                    throw new System.IO.FileLoadException(string.Format("Node with id = {0} is missing layout information.", item.Key));

                project.PhysicalNetwork.AddOrUpdateNode(ToModel(item.Value, deviceLayout, modelPortMemory, project.PhysicalNetwork), false);
            }
            // Runs after all nodes exist so that every device can inherit the project-wide
            // password. A device keeps its own password when it has a non-empty one. When the
            // setting is empty, nothing is applied.
            if (!string.IsNullOrEmpty(adminPassword))
            {
                //apply global admin password for devices that do not have admin password set
                foreach (var item in project.PhysicalNetwork.Nodes.OfType<IDeviceNode>())
                {
                    if (string.IsNullOrEmpty(item.AdminPassword))
                        item.AdminPassword = adminPassword;
                }
            }

            foreach (AST.Connection connection in source.Connections)
            {
                // A port id is absent from the dictionary when it was never declared, or when it
                // belongs to a DorroZa-family device, whose ports are not converted.
                IPort port1 = modelPortMemory.ContainsKey(connection.Port1Id) ? FindPort(connection.Port1Id, modelPortMemory) : null;
                IPort port2 = modelPortMemory.ContainsKey(connection.Port2Id) ? FindPort(connection.Port2Id, modelPortMemory) : null;
                // A connection must resolve at least one side. If both ids are unknown there is
                // nothing to attach it to.
                if (port1 == null && port2 == null)
                    throw new System.IO.FileLoadException(string.Format("Invalid connection between non existing ports {0} and {1}", connection.Port1Id, connection.Port2Id));

                // A one-sided connection is rebuilt as a link between the network's DorroZa node
                // and the known port's device. Single throws InvalidOperationException unless the
                // network holds exactly one IDorroZaNode. The file's Up flag is not used on this
                // path.
                if (port1 == null)//port1 not found when loading project
                {
                    project.PhysicalNetwork.AddConnection(
                        m_dorroZaConnectionFactory.Create(project.PhysicalNetwork.Nodes.OfType<IDorroZaNode>().Single(), port2.Device, port2)
                        );
                }
                else if (port2 == null)//port2 not found when loading project
                {
                    project.PhysicalNetwork.AddConnection(
                        m_dorroZaConnectionFactory.Create(project.PhysicalNetwork.Nodes.OfType<IDorroZaNode>().Single(), port1.Device, port1)
                        );
                }
                else
                {
                    // Only when both ports resolve does the connection keep its Up flag, as a
                    // direct port-to-port link.
                    project.PhysicalNetwork.AddPortConnection(connection.Up, port1, port2);
                }
            }

            // The returned project already contains every node, position and connection from the
            // document.
            return project;
        }

        /// <summary>
        /// Starts every setting at a default, then overwrites it from the list. Names match
        /// case-insensitively and unrecognised names are ignored. When a name repeats, the last
        /// occurrence wins. Numeric, boolean and time values are parsed strictly, so a value like
        /// "yes" for a boolean throws FormatException and aborts the load.
        /// </summary>
        private IProjectSettings ToProjectSettings(IList<AST.Setting> settings, out string adminPassword)
        {
            //settings
            adminPassword = "";
            bool autoUpdateSNMP = false;
            string snmpReadCommunity = "";
            // With no ScheduledBackupStartTime setting, the start time becomes the moment the
            // project is loaded, so it differs between loads.
            DateTime scheduledBackupStartTime = DateTime.Now;
            TimeSpan scheduledBackupInterval = TimeSpan.Zero;
            bool scheduledBackupEnabled = false;
            // Retry count and stabilisation time fall back to the constants published by
            // FirmwareUpgradeSettings rather than to literals.
            int firmwareUpgradeRetryCount = FirmwareUpgradeSettings.DefaultRetryCount;
            TimeSpan firmwareUpgradeNetworkStabilizationTime = FirmwareUpgradeSettings.DefaultNetworkStabilizationTime;
            bool showHostnameAndLocation = false;
            int SnmpAutoRefreshInterval = 0;
            // Alarm settings begin with the values from AlarmMonitoringSettings' own constructor
            // and are mutated in place by the matching settings below.
            AlarmMonitoringSettings alarmMonitoringSettings = new AlarmMonitoringSettings();

            foreach (var setting in settings)
            {
                // An example: a setting "ScheduledBackupInterval" with value "1.02:00:00" takes
                // the TimeSpan branch and yields 1 day 2 hours. ScheduledBackupStartTime and
                // AlarmCacheExpirationTime are parsed with the invariant culture; the other
                // TimeSpan settings use the current culture.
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
                    SnmpAutoRefreshInterval = int.Parse(setting.Value);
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
                    alarmMonitoringSettings.CacheExpirationTime = TimeSpan.Parse(setting.Value, System.Globalization.CultureInfo.InvariantCulture);
            }
            return new ProjectSettings(
                snmpReadCommunity,
                autoUpdateSNMP,
                scheduledBackupStartTime,
                scheduledBackupInterval,
                scheduledBackupEnabled,
                new FirmwareUpgradeSettings(
                    firmwareUpgradeRetryCount,
                    firmwareUpgradeNetworkStabilizationTime),
                showHostnameAndLocation,
                SnmpAutoRefreshInterval,
                alarmMonitoringSettings,
                false,
                new SyslogSettings
                {
#pragma warning disable 618
                    IsEnabled = false,
#pragma warning restore 618
                    LineRetainCount = 2000
                });
        }

        /// <summary>
        /// Resolves a file port id to its model port, or raises FileLoadException naming the
        /// unknown id.
        /// </summary>
        private IPort FindPort(int portId, IDictionary<int, IPort> modelPortMemory)
        {
            IPort result;
            if (!modelPortMemory.TryGetValue(portId, out result))
                throw new System.IO.FileLoadException(string.Format("Connection reference to port {0} is invalid. There is no such port.", portId));

            return result;
        }

        /// <summary>
        /// Picks the node kind from Model and Family and builds matching ports, registering each
        /// one in modelPortMemory under its file id. Model prefixes are checked before Family. For
        /// example, Model "adsl-2" with Family "DorroZa" becomes an OEM node, Family "dorroza" with
        /// any other or no Model becomes the DorroZa node, and any other non-null Model becomes a
        /// vendor node. A null Model with a non-DorroZa family becomes an unknown node.
        /// </summary>
        private INetworkNode ToModel(AST.Device source, AST.Layout sourceLayout, IDictionary<int, IPort> modelPortMemory, INetwork network)
        {
            bool dorroZaFamily = string.Equals(source.Family, "DorroZa", StringComparison.OrdinalIgnoreCase);

            INetworkNode result;
            // StartsWith uses ordinal ignore-case comparison, so "mrd-x" and "MRD-X" both match
            // regardless of culture.
            if (source.Model != null && (source.Model.StartsWith("MRD", StringComparison.OrdinalIgnoreCase) || source.Model.StartsWith("ADSL", StringComparison.OrdinalIgnoreCase)))
            {
                // Ports are created and registered before the node exists, because the node
                // factory takes the finished port list.
                List<IOemPort> ports = new List<IOemPort>();
                foreach (var srcPort in source.Ports)
                {
                    IOemPort port = ToModel(m_oemPortFactory, srcPort.Value);
                    modelPortMemory.Add(srcPort.Key, port);
                    ports.Add(port);
                }

                var deviceNode = m_oemDeviceNodeFactory.Create(network, ports);
                deviceNode.ScannedNetwork = source.ScannedNetwork;
                deviceNode.ScannedNetworkMask = source.ScannedNetworkMask;
                // The chassis id is only converted when present; an absent LldpChassisId leaves
                // ChassisId null.
                deviceNode.ChassisId = source.LldpChassisId == null ? null : ToModel(source.LldpChassisId);
                deviceNode.IPAddress = source.IP;
                deviceNode.ArpMAC = source.ArpMAC;
                deviceNode.DefaultGateway = source.DefaultGateway;
                deviceNode.Family = source.Family;
                deviceNode.Model = source.Model;
                // A null Firmware leaves FirmwareVersion null instead of being parsed.
                deviceNode.FirmwareVersion = source.Firmware == null ? null : Common.Version.Parse(source.Firmware);
                deviceNode.SerialNumber = source.SerialNumber;
                deviceNode.Hostname = source.Hostname;
                deviceNode.Location = source.Location;
                deviceNode.Netmask = source.Netmask;
                deviceNode.SnmpReadCommunity = source.SnmpReadCommunity;
                deviceNode.AdminPassword = source.AdminPassword;
                result = deviceNode;
            }
            else if (dorroZaFamily)
            {
                var dorroZaNode = m_dorroZaNodeFactory.Create(network);
                result = dorroZaNode;
            }
            else if (source.Model != null)
            {
                // The vendor branch is the only one that also sets FirmwareBackupVersion and
                // FRNTMode.
                List<IVendorPort> ports = new List<IVendorPort>();
                foreach (var srcPort in source.Ports)
                {
                    IVendorPort port = ToModel(m_vendorPortFactory, srcPort.Value);
                    modelPortMemory.Add(srcPort.Key, port);
                    ports.Add(port);
                }

                var deviceNode = m_vendorDeviceNodeFactory.Create(network, ports);
                deviceNode.ScannedNetwork = source.ScannedNetwork;
                deviceNode.ScannedNetworkMask = source.ScannedNetworkMask;
                deviceNode.ChassisId = source.LldpChassisId == null ? null : ToModel(source.LldpChassisId);
                deviceNode.IPAddress = source.IP;
                deviceNode.ArpMAC = source.ArpMAC;
                deviceNode.DefaultGateway = source.DefaultGateway;
                deviceNode.Family = source.Family;
                deviceNode.Model = source.Model;
                deviceNode.FirmwareVersion = source.Firmware == null ? null : Common.Version.Parse(source.Firmware);
                deviceNode.FirmwareBackupVersion = source.BackupFirmware == null ? null : Common.Version.Parse(source.BackupFirmware);
                deviceNode.SerialNumber = source.SerialNumber;
                // ParseFrntMode never throws: unrecognised or missing FRNT text becomes
                // FrntMode.None.
                deviceNode.FRNTMode = ParseFrntMode(source.FRNT);
                deviceNode.Hostname = source.Hostname;
                deviceNode.Location = source.Location;
                deviceNode.Netmask = source.Netmask;
                deviceNode.AdminPassword = source.AdminPassword;
                deviceNode.SnmpReadCommunity = source.SnmpReadCommunity;
                result = deviceNode;
            }
            else
            {
                // Reached only when Model is null and Family is not DorroZa; the device still
                // keeps all its addressing and identity fields.
                List<IUnknownPort> ports = new List<IUnknownPort>();
                foreach (var srcPort in source.Ports)
                {
                    IUnknownPort port = ToModel(m_unknownPortFactory, srcPort.Value);
                    modelPortMemory.Add(srcPort.Key, port);
                    ports.Add(port);
                }

                var deviceNode = m_unknownDeviceNodeFactory.Create(network, ports);
                deviceNode.ScannedNetwork = source.ScannedNetwork;
                deviceNode.ScannedNetworkMask = source.ScannedNetworkMask;
                deviceNode.ChassisId = source.LldpChassisId == null ? null : ToModel(source.LldpChassisId);
                deviceNode.IPAddress = source.IP;
                deviceNode.ArpMAC = source.ArpMAC;
                deviceNode.DefaultGateway = source.DefaultGateway;
                deviceNode.Family = source.Family;
                deviceNode.Model = source.Model;
                deviceNode.FirmwareVersion = source.Firmware == null ? null : Common.Version.Parse(source.Firmware);
                deviceNode.SerialNumber = source.SerialNumber;
                deviceNode.Hostname = source.Hostname;
                deviceNode.Location = source.Location;
                deviceNode.Netmask = source.Netmask;
                deviceNode.AdminPassword = source.AdminPassword;
                deviceNode.SnmpReadCommunity = source.SnmpReadCommunity;
                result = deviceNode;
            }

            // Layout shorts widen to the Point's doubles without loss; for example X=120, Y=-40
            // becomes Point(120, -40).
            if (sourceLayout != null)
                result.Position = new System.Windows.Point(sourceLayout.X, sourceLayout.Y);

            return result;
        }

        /// <summary>
        /// Accepts both enum member names and the FRNT_* forms. Enum.TryParse is case-sensitive
        /// here and also accepts numeric strings, so "Member" and "FRNT_MEMBER" both give Member. A
        /// null input fails every test and gives None.
        /// </summary>
        private static Common.FrntMode ParseFrntMode(string frntMode)
        {
            Common.FrntMode parsedFrntMode;
            if (Enum.TryParse(frntMode, out parsedFrntMode))
                return parsedFrntMode;
            if (frntMode == "FRNT_FOCAL_POINT") 
                return Common.FrntMode.FocalPoint;
            if (frntMode == "FRNT_MEMBER") 
                return Common.FrntMode.Member;
            if (frntMode == "FRNT_DISABLED")
                return Common.FrntMode.Disabled;
            return Common.FrntMode.None;
        }

        /// <summary>
        /// Maps each AST chassis-id type to the matching Common.LldpChassisId factory method,
        /// passing the raw text value through unchanged.
        /// </summary>
        private Common.LldpChassisId ToModel(AST.LldpChassisId chassisId)
        {
            switch (chassisId.Type)
            {
                case AST.LldpChassisIdType.Reserved:
                    return Common.LldpChassisId.Reserved(chassisId.Value);
                case AST.LldpChassisIdType.InterfaceAlias:
                    return Common.LldpChassisId.InterfaceAlias(chassisId.Value);
                case AST.LldpChassisIdType.PortComponent:
                    return Common.LldpChassisId.PortComponent(chassisId.Value);
                case AST.LldpChassisIdType.MacAddress:
                    return Common.LldpChassisId.MacAddress(chassisId.Value);
                case AST.LldpChassisIdType.NetworkAddress:
                    return Common.LldpChassisId.NetworkAddress(chassisId.Value);
                case AST.LldpChassisIdType.InterfaceName:
                    return Common.LldpChassisId.InterfaceName(chassisId.Value);
                case AST.LldpChassisIdType.ChassisComponent:
                    return Common.LldpChassisId.ChassisComponent(chassisId.Value);
                case AST.LldpChassisIdType.LocallyAssigned:
                    return Common.LldpChassisId.LocallyAssigned(chassisId.Value);
                // Reached for numeric type values that Enum.Parse accepted but that name no
                // defined member.
                default:
                    throw new ArgumentException(string.Format("Unknown LLDP chassis id type: {0}", chassisId.Type), "chassisId");
            }
        }

        /// <summary>
        /// Port names are parsed from the Description text with Ethernet as the fallback type; the
        /// parsed name also supplies the port type. Physical layer is always EthernetCopper and the
        /// boolean flag is always false.
        /// </summary>
        private IVendorPort ToModel(IVendorPortFactory vendorPortFactory, AST.Port source)
        {
            var parsedPortName = Common.PortNameParser.ParseSingleTaldeVik4xPort(source.Description, Common.PortType.Ethernet);

            // In this factory the false flag comes before PortNumber; the OEM and unknown
            // factories take it after PortNumber.
            return vendorPortFactory.Create(
                parsedPortName,
                parsedPortName.Type,
                ToModel(source.LldpPortId),
                false,
                source.PortNumber,
                Common.PhysicalLayer.EthernetCopper,
                source.InterfaceIndex
                );
        }

        /// <summary>
        /// Same conversion as the vendor port, except the argument order of the factory: here
        /// PortNumber precedes the false flag.
        /// </summary>
        private IOemPort ToModel(IOemPortFactory oemPortFactory, AST.Port source)
        {
            var parsedPortName = Common.PortNameParser.ParseSingleTaldeVik4xPort(source.Description, Common.PortType.Ethernet);

            return oemPortFactory.Create(
                parsedPortName,
                parsedPortName.Type,
                ToModel(source.LldpPortId),
                source.PortNumber,
                false,
                Common.PhysicalLayer.EthernetCopper,
                source.InterfaceIndex
                );
        }

        /// <summary>
        /// Identical to the OEM port conversion apart from the factory and the returned type.
        /// </summary>
        private IUnknownPort ToModel(IUnknownPortFactory unknownPortFactory, AST.Port source)
        {
            var parsedPortName = Common.PortNameParser.ParseSingleTaldeVik4xPort(source.Description, Common.PortType.Ethernet);

            return unknownPortFactory.Create(
                parsedPortName,
                parsedPortName.Type,
                ToModel(source.LldpPortId),
                source.PortNumber,
                false,
                Common.PhysicalLayer.EthernetCopper,
                source.InterfaceIndex
                );
        }

        /// <summary>
        /// Maps each AST port-id type to the matching Common.LldpPortId factory method. Unlike the
        /// chassis-id mapping, it has AgentCircuitId instead of ChassisComponent.
        /// </summary>
        private Common.LldpPortId ToModel(AST.LldpPortId lldpPortId)
        {
            switch (lldpPortId.Type)
            {
                case AST.LldpPortIdType.Reserved:
                    return Common.LldpPortId.Reserved(lldpPortId.Value);
                case AST.LldpPortIdType.InterfaceAlias:
                    return Common.LldpPortId.InterfaceAlias(lldpPortId.Value);
                case AST.LldpPortIdType.PortComponent:
                    return Common.LldpPortId.PortComponent(lldpPortId.Value);
                case AST.LldpPortIdType.MacAddress:
                    return Common.LldpPortId.MacAddress(lldpPortId.Value);
                case AST.LldpPortIdType.NetworkAddress:
                    return Common.LldpPortId.NetworkAddress(lldpPortId.Value);
                case AST.LldpPortIdType.InterfaceName:
                    return Common.LldpPortId.InterfaceName(lldpPortId.Value);
                case AST.LldpPortIdType.AgentCircuitId:
                    return Common.LldpPortId.AgentCircuitId(lldpPortId.Value);
                case AST.LldpPortIdType.LocallyAssigned:
                    return Common.LldpPortId.LocallyAssigned(lldpPortId.Value);
                // Catches numeric type values that parse into the enum but match no listed case,
                // so an unsupported type fails the load instead of producing an empty id.
                default:
                    throw new ArgumentException(string.Format("Unknown LLDP port id type: {0}", lldpPortId.Type), "lldpPortId");
            }
        }
        #endregion
        #region Private constants
        private static readonly byte[] s_cryptoKey = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private static readonly byte[] s_cryptoInitializationVector = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        #endregion
    }
}
