/*
 * Reads a project XML document in two stages: the Parse* methods build an intermediate tree of
 * settings, devices with their ports, connections and layout positions, and the ToModel overloads
 * then turn that tree into the project model through the injected factories. Secret values are
 * stored as Base64 text of AES-encrypted data, and DecryptValue recovers them with a key and IV
 * held in static fields. While devices are converted, one shared dictionary maps each port id from
 * the file to its model port, so every device must be built before any connection is resolved.
 * Malformed content raises FileLoadException, ArgumentException or a parse exception instead of
 * being skipped.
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
using DorroZa.DataAccess.Projects.Service.Parsers.Version_1_6.AST;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using LldpChassisId = DorroZa.Common.LldpChassisId;
using LldpPortId = DorroZa.Common.LldpPortId;
using PhysicalLayer = DorroZa.Common.PhysicalLayer;
using Connection = DorroZa.DataAccess.Projects.Service.Parsers.Version_1_6.AST.Connection;
using DeviceBaseline = DorroZa.DataAccess.Projects.Service.Parsers.Version_1_6.AST.DeviceBaseline;
using Port = DorroZa.DataAccess.Projects.Service.Parsers.Version_1_6.AST.Port;
using Project = DorroZa.DataAccess.Projects.Service.Parsers.Version_1_6.AST.Project;
using LldpChassisIdType = DorroZa.DataAccess.Projects.Service.Parsers.Version_1_6.AST.LldpChassisIdType;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_6
{
	/// <summary>
	/// Handles reading only; Serialize always throws. One instance holds no per-document state,
	/// since all working data is passed between the private methods.
	/// </summary>
	public class Parser : IProjectParser
	{
		/// <summary>
		/// AES key paired with s_cryptoInitializationVector in DecryptValue; every encrypted value
		/// in a document is decrypted with this one key.
		/// </summary>
		private static readonly byte[] s_cryptoKey = new byte[32];

		/// <summary>
		/// Fixed 16-byte IV, the block size AES requires, shared by all decryptions.
		/// </summary>
		private static readonly byte[] s_cryptoInitializationVector = new byte[16]
		{
			194,
			108,
			44,
			145,
			235,
			110,
			212,
			101,
			70,
			53,
			153,
			114,
			182,
			57,
			230,
			85
		};

		/// <summary>
		/// The factories below are chosen per device kind in ToModel(Device, ...): OEM, vendor,
		/// DorroZa and unknown nodes each have their own node factory and, except DorroZa, their
		/// own port factory.
		/// </summary>
		private readonly IProjectFactory m_projectFactory;

		private readonly IVendorDeviceNodeFactory m_vendorDeviceNodeFactory;

		private readonly IVendorPortFactory m_vendorPortFactory;

		private readonly IOemDeviceNodeFactory m_oemDeviceNodeFactory;

		private readonly IOemPortFactory m_oemPortFactory;

		private readonly IDorroZaNodeFactory m_dorroZaNodeFactory;

		private readonly IUnknownDeviceNodeFactory m_unknownDeviceNodeFactory;

		private readonly IUnknownPortFactory m_unknownPortFactory;

		private readonly IDorroZaConnectionFactory m_dorroZaConnectionFactory;

		/// <summary>
		/// Every dependency is checked for null before any field is set, so a partly built parser
		/// is never returned.
		/// </summary>
		public Parser(IProjectFactory projectFactory, IVendorDeviceNodeFactory vendorDeviceNodeFactory, IVendorPortFactory vendorPortFactory, IOemDeviceNodeFactory oemDeviceNodeFactory, IOemPortFactory oemPortFactory, IDorroZaNodeFactory dorroZaNodeFactory, IUnknownDeviceNodeFactory unknownDeviceNodeFactory, IUnknownPortFactory unknownPortFactory, IDorroZaConnectionFactory dorroZaConnectionFactory)
		{
			if (projectFactory == null)
			{
				throw new ArgumentNullException("projectFactory");
			}
			if (vendorDeviceNodeFactory == null)
			{
				throw new ArgumentNullException("vendorDeviceNodeFactory");
			}
			if (vendorPortFactory == null)
			{
				throw new ArgumentNullException("vendorPortFactory");
			}
			if (oemDeviceNodeFactory == null)
			{
				throw new ArgumentNullException("oemDeviceNodeFactory");
			}
			if (oemPortFactory == null)
			{
				throw new ArgumentNullException("oemPortFactory");
			}
			if (dorroZaNodeFactory == null)
			{
				throw new ArgumentNullException("dorroZaNodeFactory");
			}
			if (unknownDeviceNodeFactory == null)
			{
				throw new ArgumentNullException("unknownDeviceNodeFactory");
			}
			if (unknownPortFactory == null)
			{
				throw new ArgumentNullException("unknownPortFactory");
			}
			if (dorroZaConnectionFactory == null)
			{
				throw new ArgumentNullException("dorroZaConnectionFactory");
			}
			m_projectFactory = projectFactory;
			m_vendorDeviceNodeFactory = vendorDeviceNodeFactory;
			m_vendorPortFactory = vendorPortFactory;
			m_oemDeviceNodeFactory = oemDeviceNodeFactory;
			m_oemPortFactory = oemPortFactory;
			m_dorroZaNodeFactory = dorroZaNodeFactory;
			m_unknownDeviceNodeFactory = unknownDeviceNodeFactory;
			m_unknownPortFactory = unknownPortFactory;
			m_dorroZaConnectionFactory = dorroZaConnectionFactory;
		}

		/// <summary>
		/// The root element must be named Project; anything else, including an empty document, is
		/// rejected before parsing starts.
		/// </summary>
		public IProject Parse(string workingDirectory, XDocument document)
		{
			if (document == null)
			{
				throw new ArgumentNullException("document");
			}
			if (document.Root == null || document.Root.Name != "Project")
			{
				throw new ArgumentException("Invalid project - Project root tag is missing.");
			}
			// The Parse* methods are lazy iterators, so their XML reading and exceptions happen
			// here while ToList and ToDictionary enumerate them. ToDictionary throws
			// ArgumentException when two devices or two layout positions share an id.
			Project project = new Project
			{
				Settings = ParseProjectSettings(document.Root).ToList(),
				Devices = ParseDevices(document.Root).ToDictionary((KeyValuePair<int, Device> kvp) => kvp.Key, (KeyValuePair<int, Device> kvp) => kvp.Value),
				Connections = ParseConnections(document.Root).ToList(),
				Layouts = ParseLayout(document.Root).ToDictionary((KeyValuePair<int, Layout> kvp) => kvp.Key, (KeyValuePair<int, Layout> kvp) => kvp.Value)
			};
			// Conversion to the model happens only after the whole tree is parsed, so a bad
			// element anywhere stops the load before any model object is created.
			return ToModel(workingDirectory, project);
		}

		public XDocument Serialize(IProject project)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Decodes the Base64 text, decrypts it through a CryptoStream with AesManaged defaults
		/// (CBC mode, PKCS7 padding), reads the plaintext as text and hands it to ValueParser.Parse
		/// for conversion to T. Bad Base64 raises FormatException; data that does not decrypt with
		/// this key raises CryptographicException when padding is removed.
		/// </summary>
		private T DecryptValue<T>(string cipherText)
		{
			using (AesManaged aesManaged = new AesManaged())
			{
				using (ICryptoTransform transform = aesManaged.CreateDecryptor(s_cryptoKey, s_cryptoInitializationVector))
				{
					using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(cipherText)))
					{
						using (CryptoStream cryptoStream = new CryptoStream(stream, transform, CryptoStreamMode.Read))
						{
							using (StreamReader streamReader = new StreamReader(cryptoStream))
							{
								// The cast assumes ValueParser returns an object of the requested
								// type; a mismatch fails here with InvalidCastException.
								return (T)ValueParser.Parse(streamReader.ReadToEnd(), typeof(T));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Yields nothing when the Connections element is missing. Port ids are kept as raw numbers
		/// here and matched against converted ports only in ToModel.
		/// </summary>
		private IEnumerable<Connection> ParseConnections(XElement projectElement)
		{
			XElement connectionsElement = projectElement.Element("Connections");
			if (connectionsElement == null)
			{
				yield break;
			}
			foreach (XElement connectionElement in connectionsElement.Elements("Connection"))
			{
				yield return new Connection
				{
					Port1Id = connectionElement.GetAttributeValue<int>("Port1"),
					Port2Id = connectionElement.GetAttributeValue<int>("Port2"),
					Up = connectionElement.GetAttributeValue<bool>("Up")
				};
			}
		}

		/// <summary>
		/// Each Position becomes a Node id with X and Y coordinates; ToModel requires one such
		/// entry for every device id.
		/// </summary>
		private IEnumerable<KeyValuePair<int, Layout>> ParseLayout(XElement projectElement)
		{
			XElement layoutElement = projectElement.Element("Layout");
			if (layoutElement == null)
			{
				yield break;
			}
			foreach (XElement positionElement in layoutElement.Elements("Position"))
			{
				// The Node attribute is the key that links this position to a device's Id
				// attribute.
				yield return new KeyValuePair<int, Layout>(positionElement.GetAttributeValue<int>("Node"), new Layout
				{
					X = positionElement.GetAttributeValue<int>("X"),
					Y = positionElement.GetAttributeValue<int>("Y")
				});
			}
		}

		/// <summary>
		/// Yields nothing when there is no Devices element, which gives a project with no nodes.
		/// </summary>
		private IEnumerable<KeyValuePair<int, Device>> ParseDevices(XElement projectElement)
		{
			XElement devicesElement = projectElement.Element("Devices");
			if (devicesElement == null)
			{
				yield break;
			}
			foreach (XElement deviceElement in devicesElement.Elements("Device"))
			{
				yield return ParseDevice(deviceElement);
			}
		}

		/// <summary>
		/// Most fields are optional and stay null when their element is absent; Active defaults to
		/// true. SnmpReadCommunity and AdminPassword become empty strings when absent and are
		/// decrypted when present. Ports and Vlans are collected into dictionaries, so a repeated
		/// Id within one device throws ArgumentException.
		/// </summary>
		private KeyValuePair<int, Device> ParseDevice(XElement deviceElement)
		{
			return new KeyValuePair<int, Device>(deviceElement.GetAttributeValue<int>("Id"), new Device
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
				SnmpReadCommunity = ((deviceElement.GetOptionalElementValue<string>("SnmpReadCommunity") == null) ? string.Empty : DecryptValue<string>(deviceElement.GetOptionalElementValue<string>("SnmpReadCommunity"))),
				AdminPassword = ((deviceElement.GetOptionalElementValue<string>("AdminPassword") == null) ? string.Empty : DecryptValue<string>(deviceElement.GetOptionalElementValue<string>("AdminPassword"))),
				Ports = ParsePorts(deviceElement).ToDictionary((KeyValuePair<int, Port> kvp) => kvp.Key, (KeyValuePair<int, Port> kvp) => kvp.Value),
				LldpChassisId = ParseLldpChassisId(deviceElement),
				VlanIds = ParseVlans(deviceElement).ToDictionary((KeyValuePair<int, int> kvp) => kvp.Key, (KeyValuePair<int, int> kvp) => kvp.Value),
				Baseline = ParseDeviceBaseline(deviceElement.Element("Baseline"))
			});
		}

		/// <summary>
		/// Always returns an object, even when the Baseline element is missing, so later code can
		/// read Baseline.BackupBaseline without a null check; only BackupBaseline itself may be
		/// null.
		/// </summary>
		private DeviceBaseline ParseDeviceBaseline(XElement deviceBaselineElement)
		{
			DeviceBaseline deviceBaseline = new DeviceBaseline();
			deviceBaseline.BackupBaseline = deviceBaselineElement?.GetOptionalElementValue<string>("BackupBaseline");
			return deviceBaseline;
		}

		/// <summary>
		/// The LldpChassisId element is optional and gives null when absent, but once present it
		/// must carry a Type attribute.
		/// </summary>
		private Version_1_6.AST.LldpChassisId ParseLldpChassisId(XElement deviceElement)
		{
			XElement chassisIdElement = deviceElement.Element("LldpChassisId");
			if (chassisIdElement == null)
			{
				return null;
			}
			XAttribute typeAttribute = chassisIdElement.Attribute("Type");
			if (typeAttribute == null)
			{
				throw new FileLoadException(string.Format("Element '{0}' does not have the Type attribute.", chassisIdElement.GetElementPath()));
			}
			Version_1_6.AST.LldpChassisId lldpChassisId = new Version_1_6.AST.LldpChassisId();
			// The type name is matched ignoring case, so "macaddress" and "MacAddress" both work;
			// an unknown name throws ArgumentException. Value takes the element's full text
			// content.
			lldpChassisId.Type = (LldpChassisIdType)Enum.Parse(typeof(LldpChassisIdType), typeAttribute.Value, ignoreCase: true);
			lldpChassisId.Value = chassisIdElement.Value;
			return lldpChassisId;
		}

		/// <summary>
		/// Yields nothing when there is no Vlans element.
		/// </summary>
		private IEnumerable<KeyValuePair<int, int>> ParseVlans(XElement deviceElement)
		{
			XElement vlansElement = deviceElement.Element("Vlans");
			if (vlansElement == null)
			{
				yield break;
			}
			foreach (XElement vlanElement in vlansElement.Elements("Vlan"))
			{
				yield return ParseVlan(vlanElement);
			}
		}

		/// <summary>
		/// The Id attribute serves only as the dictionary key; the VlanId child element, defaulting
		/// to 0 when missing, is the value later added to the device. Example: &lt;Vlan
		/// Id="2"&gt;&lt;VlanId&gt;100&lt;/VlanId&gt;&lt;/Vlan&gt; gives the pair (2, 100).
		/// </summary>
		private KeyValuePair<int, int> ParseVlan(XElement vlanElement)
		{
			return new KeyValuePair<int, int>(vlanElement.GetAttributeValue<int>("Id"), vlanElement.GetElementValue("VlanId", 0));
		}

		/// <summary>
		/// Yields nothing when there is no Ports element, leaving the device without ports.
		/// </summary>
		private IEnumerable<KeyValuePair<int, Port>> ParsePorts(XElement deviceElement)
		{
			XElement portsElement = deviceElement.Element("Ports");
			if (portsElement == null)
			{
				yield break;
			}
			foreach (XElement portElement in portsElement.Elements("Port"))
			{
				yield return ParsePort(portElement);
			}
		}

		/// <summary>
		/// LldpPortId is required and throws when missing, while PortName, PortType and the numeric
		/// fields fall back to null, Ethernet or 0. PhysicalLayer is read as text and must name a
		/// member of the AST enum.
		/// </summary>
		private KeyValuePair<int, Port> ParsePort(XElement portElement)
		{
			return new KeyValuePair<int, Port>(portElement.GetAttributeValue<int>("Id"), new Port
			{
				LldpPortId = ParseLldpPortId(portElement),
				PortName = ParsePortName(portElement),
				PortType = ParsePortType(portElement),
				Speed = portElement.GetOptionalElementValue<string>("Speed"),
				Duplex = portElement.GetOptionalElementValue<string>("Duplex"),
				PortNumber = portElement.GetElementValue("PortNumber", 0),
				InterfaceIndex = portElement.GetElementValue("InterfaceIndex", 0),
				IsManuallyAdded = portElement.GetOptionalElementValue("IsManuallyAdded", false),
				PhysicalLayer = ParsePhysicalLayer(portElement.GetElementValue<string>("PhysicalLayer"))
			});
		}

		/// <summary>
		/// Enum.Parse here is case-sensitive, unlike the LLDP type parsing, and throws for a null
		/// or unknown name.
		/// </summary>
		private Version_1_6.AST.PhysicalLayer ParsePhysicalLayer(string value)
		{
			return (Version_1_6.AST.PhysicalLayer)Enum.Parse(typeof(Version_1_6.AST.PhysicalLayer), value);
		}

		/// <summary>
		/// Picks the name shape by whether a Number attribute exists. Example: &lt;PortName
		/// Type="Ethernet" Slot="1" Number="3"/&gt; gives a SingleTaldeVik4xPortName with type
		/// Ethernet, null prefix, slot 1 and number 3; &lt;PortName GenericName="eth0"/&gt; gives a
		/// SingleGenericPortName of type Ethernet named "eth0".
		/// </summary>
		private BasePortName ParsePortName(XElement portElement)
		{
			XElement portNameElement = portElement.Element("PortName");
			if (portNameElement == null)
			{
				return null;
			}
			// With Number present, Type is required and parsed case-sensitively, while Slot and
			// Prefix may stay null.
			uint? number = portNameElement.GetNullableAttributeValue<uint>("Number");
			if (number.HasValue)
			{
				PortType type = (PortType)Enum.Parse(typeof(PortType), portNameElement.GetAttributeValue<string>("Type"));
				uint? slot = portNameElement.GetNullableAttributeValue<uint>("Slot");
				string prefix = portNameElement.GetOptionalAttributeValue<string>("Prefix");
				return new SingleTaldeVik4xPortName(type, prefix, slot, number.Value);
			}
			// Names without a Number are always typed Ethernet, whatever Type attribute the port
			// itself has.
			return new SingleGenericPortName(PortType.Ethernet, portNameElement.GetAttributeValue<string>("GenericName"));
		}

		/// <summary>
		/// A port without a Type attribute is treated as Ethernet; a present but unknown value
		/// throws.
		/// </summary>
		private PortType ParsePortType(XElement portElement)
		{
			XAttribute typeAttribute = portElement.Attribute("Type");
			if (typeAttribute == null)
			{
				return PortType.Ethernet;
			}
			return (PortType)Enum.Parse(typeof(PortType), typeAttribute.Value);
		}

		/// <summary>
		/// Unlike the chassis id, a port id is mandatory: a missing element or missing Type
		/// attribute aborts the load with a FileLoadException naming the element path.
		/// </summary>
		private Version_1_6.AST.LldpPortId ParseLldpPortId(XElement portElement)
		{
			XElement portIdElement = portElement.Element("LldpPortId");
			if (portIdElement == null)
			{
				throw new FileLoadException(string.Format("Element '{0}' does not have the LldpPortId subelement.", portElement.GetElementPath()));
			}
			XAttribute typeAttribute = portIdElement.Attribute("Type");
			if (typeAttribute == null)
			{
				throw new FileLoadException(string.Format("Element '{0}' does not have the Type attribute.", portIdElement.GetElementPath()));
			}
			Version_1_6.AST.LldpPortId lldpPortId = new Version_1_6.AST.LldpPortId();
			lldpPortId.Type = (LldpPortIdType)Enum.Parse(typeof(LldpPortIdType), typeAttribute.Value, ignoreCase: true);
			lldpPortId.Value = portIdElement.Value;
			return lldpPortId;
		}

		/// <summary>
		/// Each Setting needs a Name and at least one of Value or EncryptedValue. When both are
		/// present Value wins and EncryptedValue is never decrypted.
		/// </summary>
		private IEnumerable<Setting> ParseProjectSettings(XElement projectElement)
		{
			XElement settingsElement = projectElement.Element("Settings");
			if (settingsElement == null)
			{
				yield break;
			}
			foreach (XElement settingElement in settingsElement.Elements("Setting"))
			{
				string name = settingElement.GetAttributeValue<string>("Name");
				string value = settingElement.GetOptionalAttributeValue<string>("Value");
				string encryptedValue = settingElement.GetOptionalAttributeValue<string>("EncryptedValue");
				// A setting with neither attribute is a hard error, so a later reader never sees a
				// null value.
				if (value == null && encryptedValue == null)
				{
					throw new FileLoadException(string.Format("Element '{0}' has neither the 'Value' attribute nor the 'EncryptedValue' attribute.", settingElement.GetElementPath()));
				}
				yield return new Setting
				{
					Name = name,
					Value = (value ?? DecryptValue<string>(encryptedValue))
				};
			}
		}

		/// <summary>
		/// Builds the project from its settings, adds every device node, applies the project-wide
		/// admin password, then resolves connections. That order matters: connections look up ports
		/// that only exist after all devices are converted.
		/// </summary>
		private IProject ToModel(string workingDirectory, Project source)
		{
			// The admin password is passed out separately because ProjectSettings has no place for
			// it; it is pushed onto device nodes below.
			IProjectSettings projectSettings = ToProjectSettings(source.Settings, out string adminPassword);
			IProject project = m_projectFactory.Create(workingDirectory, projectSettings);
			// Maps file port ids to model ports across all devices, so port ids must be unique
			// project-wide; a repeat makes Dictionary.Add throw.
			IDictionary<int, IPort> modelPortMemory = new Dictionary<int, IPort>();
			foreach (KeyValuePair<int, Device> device in source.Devices)
			{
				// Every device needs a layout position, though layout entries without a device are
				// ignored.
				if (!source.Layouts.TryGetValue(device.Key, out Layout sourceLayout))
				{
					throw new FileLoadException($"Node with id = {device.Key} is missing layout information.");
				}
				// Nodes are added with false as the second argument, one by one as they are
				// converted.
				project.PhysicalNetwork.AddOrUpdateNode(ToModel(device.Value, sourceLayout, modelPortMemory, project.PhysicalNetwork), false);
			}
			// The project-level password only fills device nodes whose own password is null or
			// empty; a device's own decrypted password is kept.
			if (!string.IsNullOrEmpty(adminPassword))
			{
				foreach (IDeviceNode deviceNode in project.PhysicalNetwork.Nodes.OfType<IDeviceNode>())
				{
					if (string.IsNullOrEmpty(deviceNode.AdminPassword))
					{
						deviceNode.AdminPassword = adminPassword;
					}
				}
			}
			// Each connection names two file port ids. When both resolve, the ports are linked
			// directly; when only one resolves, the other end is treated as the DorroZa node; when
			// neither resolves, the load fails.
			foreach (Connection connection in source.Connections)
			{
				// Ports of a DorroZa-family device are never registered in modelPortMemory, so an
				// id pointing at such a port, or at no port at all, comes out null here.
				IPort port = modelPortMemory.ContainsKey(connection.Port1Id) ? FindPort(connection.Port1Id, modelPortMemory) : null;
				IPort port2 = modelPortMemory.ContainsKey(connection.Port2Id) ? FindPort(connection.Port2Id, modelPortMemory) : null;
				if (port == null && port2 == null)
				{
					throw new FileLoadException($"Invalid connection between non existing ports {connection.Port1Id} and {connection.Port2Id}");
				}
				if (port == null)
				{
					// Single() requires exactly one DorroZa node in the network and throws
					// InvalidOperationException when there are none or several.
					IDorroZaNode node = project.PhysicalNetwork.Nodes.OfType<IDorroZaNode>().Single();
					project.PhysicalNetwork.AddConnection(m_dorroZaConnectionFactory.Create(node, port2.Device, port2));
				}
				else if (port2 == null)
				{
					IDorroZaNode node2 = project.PhysicalNetwork.Nodes.OfType<IDorroZaNode>().Single();
					project.PhysicalNetwork.AddConnection(m_dorroZaConnectionFactory.Create(node2, port.Device, port));
				}
				else
				{
					// Only port-to-port links carry the Up flag from the file; connections to the
					// DorroZa node do not use it.
					project.PhysicalNetwork.AddPortConnection(connection.Up, port, port2);
				}
			}
			return project;
		}

		/// <summary>
		/// Converts by numeric value, so the AST enum and the common PhysicalLayer enum must keep
		/// matching underlying numbers.
		/// </summary>
		private PhysicalLayer ToModel(Version_1_6.AST.PhysicalLayer physicalLayer)
		{
			return (PhysicalLayer)physicalLayer;
		}

		/// <summary>
		/// Settings are matched by name ignoring case, unknown names are skipped, and a repeated
		/// name lets the later value win. Example: Name="autoupdatesnmp" Value="True" sets
		/// autoUpdateSnmp to true. Bad text makes bool.Parse, int.Parse, DateTime.Parse or
		/// TimeSpan.Parse throw.
		/// </summary>
		private IProjectSettings ToProjectSettings(IList<Setting> settings, out string adminPassword)
		{
			// Each local starts at the value used when its setting is missing from the file.
			adminPassword = string.Empty;
			bool autoUpdateSnmp = false;
			string snmpReadCommunity = string.Empty;
			// Without a ScheduledBackupStartTime setting the start time is the moment of loading,
			// so it differs from load to load.
			DateTime scheduledBackupStartTime = DateTime.Now;
			TimeSpan scheduledBackupInterval = TimeSpan.Zero;
			bool scheduledBackupEnabled = false;
			int firmwareUpgradeRetryCount = FirmwareUpgradeSettings.DefaultRetryCount;
			TimeSpan firmwareUpgradeNetworkStabilizationTime = FirmwareUpgradeSettings.DefaultNetworkStabilizationTime;
			bool showHostnameAndLocation = false;
			int snmpAutoRefreshInterval = 0;
			AlarmMonitoringSettings alarmMonitoringSettings = new AlarmMonitoringSettings();
			bool autoDiscoverUnits = false;
			foreach (Setting setting in settings)
			{
				if (setting.Name.Equals("AdminPassword", StringComparison.OrdinalIgnoreCase))
				{
					adminPassword = setting.Value;
				}
				else if (setting.Name.Equals("AutoUpdateSNMP", StringComparison.OrdinalIgnoreCase))
				{
					autoUpdateSnmp = bool.Parse(setting.Value);
				}
				else if (setting.Name.Equals("SnmpReadCommunity", StringComparison.OrdinalIgnoreCase))
				{
					snmpReadCommunity = setting.Value;
				}
				else if (setting.Name.Equals("ScheduledBackupStartTime", StringComparison.OrdinalIgnoreCase))
				{
					scheduledBackupStartTime = DateTime.Parse(setting.Value, CultureInfo.InvariantCulture);
				}
				else if (setting.Name.Equals("ScheduledBackupInterval", StringComparison.OrdinalIgnoreCase))
				{
					scheduledBackupInterval = TimeSpan.Parse(setting.Value);
				}
				else if (setting.Name.Equals("ScheduledBackupEnabled", StringComparison.OrdinalIgnoreCase))
				{
					scheduledBackupEnabled = bool.Parse(setting.Value);
				}
				else if (setting.Name.Equals("FirmwareUpgradeRetryCount", StringComparison.OrdinalIgnoreCase))
				{
					firmwareUpgradeRetryCount = int.Parse(setting.Value);
				}
				else if (setting.Name.Equals("FirmwareUpgradeNetworkStabilizationTime", StringComparison.OrdinalIgnoreCase))
				{
					firmwareUpgradeNetworkStabilizationTime = TimeSpan.Parse(setting.Value);
				}
				else if (setting.Name.Equals("ShowHostnameAndLocation", StringComparison.OrdinalIgnoreCase))
				{
					showHostnameAndLocation = bool.Parse(setting.Value);
				}
				else if (setting.Name.Equals("SnmpAutoRefreshInterval", StringComparison.OrdinalIgnoreCase))
				{
					snmpAutoRefreshInterval = int.Parse(setting.Value);
				}
				else if (setting.Name.Equals("AlarmMonitoringEnabled", StringComparison.OrdinalIgnoreCase))
				{
					alarmMonitoringSettings.Enabled = bool.Parse(setting.Value);
				}
				else if (setting.Name.Equals("ShouldCombineLinkAndFrntDownAlarms", StringComparison.OrdinalIgnoreCase))
				{
					alarmMonitoringSettings.ShouldCombineLinkAndFrntDownAlarms = bool.Parse(setting.Value);
				}
				else if (setting.Name.Equals("AlarmEventLoggingEnabled", StringComparison.OrdinalIgnoreCase))
				{
					alarmMonitoringSettings.EventLogging.Enabled = bool.Parse(setting.Value);
				}
				else if (setting.Name.Equals("AlarmEventLinesPerCsvFile", StringComparison.OrdinalIgnoreCase))
				{
					alarmMonitoringSettings.EventLogging.LinesPerCsvFile = int.Parse(setting.Value);
				}
				else if (setting.Name.Equals("AlarmEventExportDirectoryPath", StringComparison.OrdinalIgnoreCase))
				{
					alarmMonitoringSettings.EventLogging.ExportDirectoryPath = setting.Value;
				}
				else if (setting.Name.Equals("AlarmCacheExpirationTime", StringComparison.OrdinalIgnoreCase))
				{
					alarmMonitoringSettings.CacheExpirationTime = TimeSpan.Parse(setting.Value, CultureInfo.InvariantCulture);
				}
				else if (setting.Name.Equals("AutoDiscoverUnits", StringComparison.OrdinalIgnoreCase))
				{
					autoDiscoverUnits = bool.Parse(setting.Value);
				}
			}
			FirmwareUpgradeSettings firmwareUpgradeSettings = new FirmwareUpgradeSettings(firmwareUpgradeRetryCount, firmwareUpgradeNetworkStabilizationTime);
			// Syslog is always disabled with 2000 retained lines, since no setting read above
			// affects it.
			return new ProjectSettings(snmpReadCommunity, autoUpdateSnmp, scheduledBackupStartTime, scheduledBackupInterval, scheduledBackupEnabled, firmwareUpgradeSettings, showHostnameAndLocation, snmpAutoRefreshInterval, alarmMonitoringSettings, autoDiscoverUnits, new SyslogSettings
			{
				IsEnabled = false,
				LineRetainCount = 2000
			});
		}

		/// <summary>
		/// Looks up a converted port by its file id and throws FileLoadException naming the id when
		/// it is absent.
		/// </summary>
		private IPort FindPort(int portId, IDictionary<int, IPort> modelPortMemory)
		{
			if (!modelPortMemory.TryGetValue(portId, out IPort port))
			{
				throw new FileLoadException($"Connection reference to port {portId} is invalid. There is no such port.");
			}
			return port;
		}

		/// <summary>
		/// Chooses the node kind in a fixed order: a Model starting with "MRD" or "ADSL" makes an
		/// OEM node even when Family is DorroZa, then a DorroZa family gives a DorroZa node, then
		/// any other non-null Model gives a vendor node, and otherwise an unknown node. Every kind
		/// except DorroZa registers its ports in modelPortMemory.
		/// </summary>
		private INetworkNode ToModel(Device source, Layout sourceLayout, IDictionary<int, IPort> modelPortMemory, INetwork network)
		{
			// The Family check ignores case, so "dorroza" also selects the DorroZa branch.
			bool isDorroZaNode = string.Equals(source.Family, "DorroZa", StringComparison.OrdinalIgnoreCase);
			INetworkNode networkNode;
			if (source.Model != null && (source.Model.StartsWith("MRD", StringComparison.OrdinalIgnoreCase) || source.Model.StartsWith("ADSL", StringComparison.OrdinalIgnoreCase)))
			{
				List<IOemPort> oemPorts = new List<IOemPort>();
				foreach (KeyValuePair<int, Port> sourcePort in source.Ports)
				{
					IOemPort oemPort = ToModel(m_oemPortFactory, sourcePort.Value);
					// Ports are registered under their file id before the node is created, so
					// later connections can find them.
					modelPortMemory.Add(sourcePort.Key, oemPort);
					oemPorts.Add(oemPort);
				}
				IOemDeviceNode oemDeviceNode = m_oemDeviceNodeFactory.Create(network, oemPorts);
				ApplyDeviceProperties(oemDeviceNode, source);
				((IKnownDeviceNode)oemDeviceNode).Baseline.BackupBaseline = source.Baseline.BackupBaseline;
				networkNode = oemDeviceNode;
			}
			else if (isDorroZaNode)
			{
				// A DorroZa node gets no ports, addresses or credentials from the file; only its
				// position is applied below.
				networkNode = m_dorroZaNodeFactory.Create(network);
			}
			else if (source.Model != null)
			{
				List<IVendorPort> vendorPorts = new List<IVendorPort>();
				foreach (KeyValuePair<int, Port> sourcePort in source.Ports)
				{
					IVendorPort vendorPort = ToModel(m_vendorPortFactory, sourcePort.Value);
					modelPortMemory.Add(sourcePort.Key, vendorPort);
					vendorPorts.Add(vendorPort);
				}
				IVendorDeviceNode vendorDeviceNode = m_vendorDeviceNodeFactory.Create(network, vendorPorts);
				ApplyDeviceProperties(vendorDeviceNode, source);
				// Only vendor nodes keep the backup firmware version and FRNT mode; OEM and
				// unknown nodes discard them.
				vendorDeviceNode.FirmwareBackupVersion = (source.BackupFirmware == null) ? null : DorroZa.Common.Version.Parse(source.BackupFirmware);
				vendorDeviceNode.FRNTMode = ParseFrntMode(source.FRNT);
				((IKnownDeviceNode)vendorDeviceNode).Baseline.BackupBaseline = source.Baseline.BackupBaseline;
				networkNode = vendorDeviceNode;
			}
			else
			{
				// Unknown nodes receive the common device properties but no baseline.
				List<IUnknownPort> unknownPorts = new List<IUnknownPort>();
				foreach (KeyValuePair<int, Port> sourcePort in source.Ports)
				{
					IUnknownPort unknownPort = ToModel(m_unknownPortFactory, sourcePort.Value);
					modelPortMemory.Add(sourcePort.Key, unknownPort);
					unknownPorts.Add(unknownPort);
				}
				IUnknownDeviceNode unknownDeviceNode = m_unknownDeviceNodeFactory.Create(network, unknownPorts);
				ApplyDeviceProperties(unknownDeviceNode, source);
				networkNode = unknownDeviceNode;
			}
			// Position is set last, from the layout found for this device id.
			if (sourceLayout != null)
			{
				networkNode.Position = new Point(sourceLayout.X, sourceLayout.Y);
			}
			return networkNode;
		}

		/// <summary>
		/// Copies the shared fields onto any device node kind. Firmware is parsed into a version
		/// object only when present, and the chassis id is converted only when one was read.
		/// </summary>
		private void ApplyDeviceProperties(IDeviceNode deviceNode, Device source)
		{
			deviceNode.ScannedNetwork = source.ScannedNetwork;
			deviceNode.ScannedNetworkMask = source.ScannedNetworkMask;
			deviceNode.ChassisId = (source.LldpChassisId == null) ? null : ToModel(source.LldpChassisId);
			deviceNode.IPAddress = source.IP;
			deviceNode.ArpMAC = source.ArpMAC;
			deviceNode.DefaultGateway = source.DefaultGateway;
			deviceNode.Family = source.Family;
			deviceNode.Model = source.Model;
			deviceNode.FirmwareVersion = (source.Firmware == null) ? null : DorroZa.Common.Version.Parse(source.Firmware);
			deviceNode.SerialNumber = source.SerialNumber;
			deviceNode.Hostname = source.Hostname;
			deviceNode.Location = source.Location;
			deviceNode.Netmask = source.Netmask;
			deviceNode.SnmpReadCommunity = source.SnmpReadCommunity;
			deviceNode.AdminPassword = source.AdminPassword;
			// Only VLAN values are added; the Id keys used in the file are dropped.
			foreach (KeyValuePair<int, int> vlan in source.VlanIds)
			{
				deviceNode.VlanIds.Add(vlan.Value);
			}
		}

		/// <summary>
		/// Maps FRNT text to FrntMode. Enum.TryParse first accepts exact member names
		/// (case-sensitive) or numeric text; then three fixed spellings are mapped. Example:
		/// "FRNT_MEMBER" gives Member, while null or any other text gives None.
		/// </summary>
		private static FrntMode ParseFrntMode(string frntMode)
		{
			if (Enum.TryParse(frntMode, out FrntMode result))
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
		/// Maps each AST chassis id type to the matching factory method on the common
		/// LldpChassisId, keeping the raw Value text.
		/// </summary>
		private LldpChassisId ToModel(Version_1_6.AST.LldpChassisId chassisId)
		{
			switch (chassisId.Type)
			{
			case LldpChassisIdType.Reserved:
				return LldpChassisId.Reserved(chassisId.Value);
			case LldpChassisIdType.InterfaceAlias:
				return LldpChassisId.InterfaceAlias(chassisId.Value);
			case LldpChassisIdType.PortComponent:
				return LldpChassisId.PortComponent(chassisId.Value);
			case LldpChassisIdType.MacAddress:
				return LldpChassisId.MacAddress(chassisId.Value);
			case LldpChassisIdType.NetworkAddress:
				return LldpChassisId.NetworkAddress(chassisId.Value);
			case LldpChassisIdType.InterfaceName:
				return LldpChassisId.InterfaceName(chassisId.Value);
			case LldpChassisIdType.ChassisComponent:
				return LldpChassisId.ChassisComponent(chassisId.Value);
			case LldpChassisIdType.LocallyAssigned:
				return LldpChassisId.LocallyAssigned(chassisId.Value);
			// Reached for a Type outside the named members, such as a number accepted by
			// Enum.Parse during parsing.
			default:
				throw new ArgumentException($"Unknown LLDP chassis id type: {chassisId.Type}", "chassisId");
			}
		}

		/// <summary>
		/// Vendor ports keep the PhysicalLayer read from the file, and their factory takes
		/// IsManuallyAdded before PortNumber.
		/// </summary>
		private IVendorPort ToModel(IVendorPortFactory vendorPortFactory, Port source)
		{
			return vendorPortFactory.Create(source.PortName, source.PortType, ToModel(source.LldpPortId), source.IsManuallyAdded, source.PortNumber, ToModel(source.PhysicalLayer), source.InterfaceIndex);
		}

		/// <summary>
		/// OEM and unknown ports always get PhysicalLayer Unknown, regardless of the value parsed
		/// for the port, and their factories take PortNumber before IsManuallyAdded.
		/// </summary>
		private IOemPort ToModel(IOemPortFactory oemPortFactory, Port source)
		{
			return oemPortFactory.Create(source.PortName, source.PortType, ToModel(source.LldpPortId), source.PortNumber, source.IsManuallyAdded, ToModel(Version_1_6.AST.PhysicalLayer.Unknown), source.InterfaceIndex);
		}

		private IUnknownPort ToModel(IUnknownPortFactory unknownPortFactory, Port source)
		{
			return unknownPortFactory.Create(source.PortName, source.PortType, ToModel(source.LldpPortId), source.PortNumber, source.IsManuallyAdded, ToModel(Version_1_6.AST.PhysicalLayer.Unknown), source.InterfaceIndex);
		}

		/// <summary>
		/// Same mapping as the chassis id conversion, except that AgentCircuitId takes the place of
		/// ChassisComponent; unnamed numeric types throw.
		/// </summary>
		private LldpPortId ToModel(Version_1_6.AST.LldpPortId lldpPortId)
		{
			switch (lldpPortId.Type)
			{
			case LldpPortIdType.Reserved:
				return LldpPortId.Reserved(lldpPortId.Value);
			case LldpPortIdType.InterfaceAlias:
				return LldpPortId.InterfaceAlias(lldpPortId.Value);
			case LldpPortIdType.PortComponent:
				return LldpPortId.PortComponent(lldpPortId.Value);
			case LldpPortIdType.MacAddress:
				return LldpPortId.MacAddress(lldpPortId.Value);
			case LldpPortIdType.NetworkAddress:
				return LldpPortId.NetworkAddress(lldpPortId.Value);
			case LldpPortIdType.InterfaceName:
				return LldpPortId.InterfaceName(lldpPortId.Value);
			case LldpPortIdType.AgentCircuitId:
				return LldpPortId.AgentCircuitId(lldpPortId.Value);
			case LldpPortIdType.LocallyAssigned:
				return LldpPortId.LocallyAssigned(lldpPortId.Value);
			default:
				throw new ArgumentException($"Unknown LLDP port id type: {lldpPortId.Type}", "lldpPortId");
			}
		}
	}
}
