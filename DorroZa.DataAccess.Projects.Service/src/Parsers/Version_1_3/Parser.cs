/*
 * Reads a project XML document in the 1.3 layout and builds the live project model from it in two
 * passes. Parse first walks the Project root into plain AST records (settings, devices with their
 * ports, VLANs and LLDP ids, connections and layout positions), and ToModel then turns those
 * records into model objects through the injected factories. While devices are converted, a port
 * map keyed by file port id is filled, and connections are resolved against it only after every
 * device exists. Values stored encrypted are Base64 AES ciphertext, decrypted with one static key
 * and IV. Writing a project back to XML is not supported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Xml.Linq;
using VendorBranding;
using DorroZa.Common;
using DorroZa.DataAccess.Projects.Service.Parsers.Version_1_3.AST;
using DorroZa.Models;
using ProjectLayout = DorroZa.DataAccess.Projects.Service.Parsers.Version_1_3.AST.Layout;
using DorroZa.Models.PhysicalNetwork;
using LldpChassisIdType = DorroZa.DataAccess.Projects.Service.Parsers.Version_1_3.AST.LldpChassisIdType;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_3
{
	/// <summary>
	/// Holds only the injected factories and no per-parse state, so one instance can parse several
	/// documents; everything built during a parse lives in locals passed between the private
	/// methods.
	/// </summary>
	public class Parser
		: IProjectParser
	{
		/// <summary>
		/// Key and IV handed to AesManaged.CreateDecryptor in DecryptValue; 32 and 16 bytes match a
		/// 256-bit AES key and the 128-bit AES block. The same pair serves every encrypted setting
		/// and device value, so a file only decrypts if it was written with this exact pair.
		/// </summary>
		private static readonly byte[] s_cryptoKey = new byte[32];
		private static readonly byte[] s_cryptoInitializationVector = new byte[16];

		/// <summary>
		/// Node factories are chosen by the device classification in ToModel(AST.Device, ...),
		/// while the port factories are passed explicitly to the matching ToModel port overloads.
		/// </summary>
		private readonly IProjectFactory m_projectFactory;
		private readonly IVendorDeviceNodeFactory m_vendorDeviceNodeFactory;
		private readonly IVendorPortFactory m_vendorPortFactory;
		private readonly IOemDeviceNodeFactory m_oemDeviceNodeFactory;
		private readonly IOemPortFactory m_oemPortFactory;
		private readonly IDorroZaNodeFactory m_dorroZaNodeFactory;
		private readonly IUnknownDeviceNodeFactory m_unknownDeviceNodeFactory;
		/// <summary>
		/// Used only when a connection names one port id that is missing from the port map; it then
		/// links the known port's device to the single DorroZa node.
		/// </summary>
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
			// All nine dependencies are required, and a null one throws ArgumentNullException
			// naming that parameter, so a parser can never exist with a missing factory.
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

		/// <summary>
		/// Requires a non-null document whose root element is named exactly Project in no
		/// namespace; anything else throws before any parsing starts. workingDirectory is not
		/// checked here and goes unchanged to the project factory.
		/// </summary>
		public IProject Parse(string workingDirectory, XDocument document)
		{
			if (document == null)
				throw new ArgumentNullException("document");
			if (document.Root == null || document.Root.Name != "Project")
				throw new ArgumentException("Invalid project - Project root tag is missing.");

			// The Parse helpers are lazy iterators, so these ToList and ToDictionary calls are
			// what actually read the XML, and any FileLoadException or format error from a child
			// element surfaces here. ToDictionary throws ArgumentException when two Device
			// elements share an Id or two Position elements share a Node, so both must be unique
			// in the file.
			var parsedProject = new AST.Project
				{
					Settings = ParseProjectSettings(document.Root).ToList(),
					Devices = ParseDevices(document.Root).ToDictionary(kvp => kvp.Key, kvp => kvp.Value),
					Connections = ParseConnections(document.Root).ToList(),
					Layouts = ParseLayout(document.Root).ToDictionary(kvp => kvp.Key, kvp => kvp.Value)
				};

			// All reading finishes before the first factory call, so a malformed element anywhere
			// in the file stops the load before any model object is built.
			return ToModel(workingDirectory, parsedProject);
		}

		public XDocument Serialize(IProject project)
		{
			// Any call throws NotSupportedException: projects in this layout can be loaded but not
			// written back.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Base64-decodes cipherText, decrypts it with AES using the static key and IV and
		/// AesManaged's default CBC mode and PKCS7 padding, reads the result as text and converts
		/// it to T through ValueParser. Invalid Base64 throws FormatException and data that does
		/// not decrypt cleanly fails with CryptographicException; a null cipherText throws from
		/// Convert.FromBase64String, which is why every caller tests for null first.
		/// </summary>
		private T DecryptValue<T>(string cipherText)
		{
			using (var aesAlg = new AesManaged())
			{
				using (var decryptor = aesAlg.CreateDecryptor(s_cryptoKey, s_cryptoInitializationVector))
				{
					using (var memoryStream = new MemoryStream(Convert.FromBase64String(cipherText)))
					{
						using (var csDecrypt = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
						{
							// A StreamReader without an explicit encoding reads the plaintext as
							// UTF-8, honouring a byte order mark if one is present.
							using (var srDecrypt = new StreamReader(csDecrypt))
							{
								var clearText = srDecrypt.ReadToEnd();
								// The cast needs ValueParser to return an object of type T; every
								// call in this class asks for string.
								return (T)ValueParser.Parse(clearText, typeof(T));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Yields one record per Connection child, and a missing Connections element yields nothing
		/// instead of failing. Port1 and Port2 are raw file port ids that only gain meaning when
		/// ToModel matches them against the port map.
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
		/// Maps a node id (the Node attribute, matching a Device Id) to its X and Y position;
		/// ToModel needs one entry for every device and never looks at positions whose node id has
		/// no device.
		/// </summary>
		private IEnumerable<KeyValuePair<int, ProjectLayout>> ParseLayout(XElement projectElement)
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
								X = positionElement.GetAttributeValue<int>("X"),
								Y = positionElement.GetAttributeValue<int>("Y")
							});
				}
			}
		}

		/// <summary>
		/// A missing Devices element yields an empty sequence, which leads to a project with no
		/// nodes; each Device element is turned into an id and record pair by ParseDevice.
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

		/// <summary>
		/// Keys the device by its Id attribute and reads almost every field with
		/// GetOptionalElementValue, so an absent child leaves null. Active alone falls back to true
		/// when missing.
		/// </summary>
		private KeyValuePair<int, AST.Device> ParseDevice(XElement deviceElement)
		{
			// SnmpReadCommunity and AdminPassword are decrypted when present and become the empty
			// string, not null, when absent; that is what lets the project-wide admin password
			// fill them later through its IsNullOrEmpty check.
			return new KeyValuePair<int, AST.Device>(
				deviceElement.GetAttributeValue<int>("Id"),
				new AST.Device
					{
						Active = deviceElement.GetElementValue<bool>("Active", true),
						ScannedNetwork = deviceElement.GetOptionalElementValue<System.Net.IPAddress>("ScannedNetwork"),
						ScannedNetworkMask = deviceElement.GetOptionalElementValue<System.Net.IPAddress>("ScannedNetworkMask"),
						ArpMAC = deviceElement.GetOptionalElementValue<Common.MacAddress>("ArpMAC"),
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
						LldpChassisId = ParseLldpChassisId(deviceElement),
						VlanIds = ParseVlans(deviceElement).ToDictionary(kvp => kvp.Key, kvp => kvp.Value)
					});
		}

		/// <summary>
		/// The chassis id is optional: without an LldpChassisId element this returns null, which
		/// becomes a null ChassisId on the node. When the element exists, its Type attribute is
		/// mandatory and parsed ignoring case, so "macaddress" and "MacAddress" both work, while an
		/// unknown name throws ArgumentException from Enum.Parse. Value is the element's entire
		/// text content.
		/// </summary>
		private AST.LldpChassisId ParseLldpChassisId(XElement deviceElement)
		{
			var lldpChassisIdElement = deviceElement.Element("LldpChassisId");
			if (lldpChassisIdElement == null)
			{
				return null;
			}

			var chassisIdTypeAttribute = lldpChassisIdElement.Attribute("Type");
			if (chassisIdTypeAttribute == null)
			{
				// The element path in the message tells the user where in the file the attribute
				// is missing.
				throw new FileLoadException(string.Format("Element '{0}' does not have the Type attribute.", lldpChassisIdElement.GetElementPath()));
			}

			return new AST.LldpChassisId
				{
					Type = (LldpChassisIdType)Enum.Parse(typeof(LldpChassisIdType), chassisIdTypeAttribute.Value, true),
					Value = lldpChassisIdElement.Value
				};
		}

		/// <summary>
		/// Yields Id to VlanId pairs from the Vlans element; a missing Vlans element gives no
		/// VLANs. Only the values reach the model, but the Id keys must still be unique per device
		/// because ParseDevice gathers them with ToDictionary.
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
		/// Example: a Vlan element with Id 3 and a VlanId child of 20 yields the pair (3, 20), and
		/// the device later gets VLAN 20; a Vlan with no VlanId child gets 0.
		/// </summary>
		private KeyValuePair<int, int> ParseVlan(XElement vlanElement)
		{
			return new KeyValuePair<int, int>(
				vlanElement.GetAttributeValue<int>("Id"),
				vlanElement.GetElementValue<int>("VlanId", 0)
			);
		}

		/// <summary>
		/// Port Ids only need to be unique within one device for this ToDictionary, but ToModel
		/// later adds every port to one shared map, so a repeated id on another device fails there.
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
		/// Every port must carry an LldpPortId, so ParseLldpPortId throws for a port without one.
		/// PortNumber and InterfaceIndex default to 0 and IsManuallyAdded to false when their
		/// elements are absent; Description is later the input for the port name.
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
		/// Both the LldpPortId element and its Type attribute are mandatory, each absence throwing
		/// FileLoadException with the element path. Type is parsed ignoring case and an unknown
		/// name throws ArgumentException; a numeric string such as "42" parses even if no member
		/// has that value and is only rejected by the switch in ToModel(AST.LldpPortId).
		/// </summary>
		private AST.LldpPortId ParseLldpPortId(XElement portElement)
		{
			var lldpPortIdElement = portElement.Element("LldpPortId");
			if (lldpPortIdElement == null)
			{
				throw new FileLoadException(string.Format("Element '{0}' does not have the LldpPortId subelement.", portElement.GetElementPath()));
			}

			var portIdTypeAttribute = lldpPortIdElement.Attribute("Type");
			if (portIdTypeAttribute == null)
			{
				throw new FileLoadException(string.Format("Element '{0}' does not have the Type attribute.", lldpPortIdElement.GetElementPath()));
			}

			return new AST.LldpPortId
				{
					Type = (LldpPortIdType)Enum.Parse(typeof(LldpPortIdType), portIdTypeAttribute.Value, true),
					Value = lldpPortIdElement.Value
				};
		}

		/// <summary>
		/// Each Setting needs a Name plus a Value or an EncryptedValue; when both are present the
		/// plain Value wins and nothing is decrypted, and when neither is the load fails. Repeated
		/// names are all yielded, so ToProjectSettings ends up with the last one.
		/// </summary>
		private IEnumerable<AST.Setting> ParseProjectSettings(XElement projectElement)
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
					{
						throw new FileLoadException(string.Format("Element '{0}' has neither the 'Value' attribute nor the 'EncryptedValue' attribute.", settingElement.GetElementPath()));
					}

					yield return new AST.Setting
					{
						Name = name,
						Value = value ?? DecryptValue<string>(encryptedValue)
					};
				}
			}
		}

		/// <summary>
		/// Builds the project in a fixed order: settings first (which also return the project-wide
		/// admin password), then every device at its layout position, then the admin password
		/// fallback, and connections last, because those can only be resolved once every port is in
		/// portMemory.
		/// </summary>
		private IProject ToModel(string workingDirectory, AST.Project source)
		{
			string adminPassword;
			var project = m_projectFactory.Create(workingDirectory, ToProjectSettings(source.Settings, out adminPassword));
			// Maps file port ids to the model ports made for them. ToModel(AST.Device, ...) fills
			// it for OEM, vendor and unknown devices only, so ports listed under a DorroZa device
			// never resolve here.
			var portMemory = new Dictionary<int, IPort>();

			foreach (var device in source.Devices)
			{
				ProjectLayout deviceLayout;
				// Every device needs a matching Position element; one without aborts the whole
				// load, naming the device id.
				if (!source.Layouts.TryGetValue(device.Key, out deviceLayout))
				{
					throw new FileLoadException(string.Format("Node with id = {0} is missing layout information.", device.Key));
				}

				project.PhysicalNetwork.AddOrUpdateNode(ToModel(device.Value, deviceLayout, portMemory, project.PhysicalNetwork), false);
			}

			// The project AdminPassword setting acts as a default: it is copied only into device
			// nodes whose own password is null or empty. Example: with project password "abc" and
			// devices holding no password and "xyz", they end as "abc" and "xyz".
			if (!string.IsNullOrEmpty(adminPassword))
			{
				foreach (var node in project.PhysicalNetwork.Nodes.OfType<IDeviceNode>())
				{
					if (string.IsNullOrEmpty(node.AdminPassword))
					{
						node.AdminPassword = adminPassword;
					}
				}
			}

			// A connection with both ports known becomes a port-to-port link carrying the Up flag.
			// If exactly one id is unknown, that end is treated as the DorroZa node and the known
			// port's device is linked to it, with Up not used; if neither is known the load fails.
			// Example: Port1 = 5 in the map and Port2 = 900 absent gives a DorroZa connection
			// through port 5.
			foreach (var connection in source.Connections)
			{
				// ContainsKey is tested first, so FindPort never throws on this path; an id
				// missing from the map becomes null here instead.
				var port1 = portMemory.ContainsKey(connection.Port1Id) ? FindPort(connection.Port1Id, portMemory) : null;
				var port2 = portMemory.ContainsKey(connection.Port2Id) ? FindPort(connection.Port2Id, portMemory) : null;

				if (port1==null && port2 == null)
				{
					throw new FileLoadException(string.Format("Invalid connection between non existing ports {0} and {1}", connection.Port1Id, connection.Port2Id));
				}
				if (port1 == null)
				{
					// Single() needs exactly one DorroZa node in the network and throws
					// InvalidOperationException with none or several, so a file with a one-sided
					// connection must hold exactly one device whose Family is DorroZa and whose
					// Model does not start with MRD or ADSL.
					project.PhysicalNetwork.AddConnection(
						m_dorroZaConnectionFactory.Create(
							project.PhysicalNetwork.Nodes.OfType<IDorroZaNode>().Single(),
							port2.Device,
							port2));
				}
				else if(port2 == null)
				{
					project.PhysicalNetwork.AddConnection(
						m_dorroZaConnectionFactory.Create(
							project.PhysicalNetwork.Nodes.OfType<IDorroZaNode>().Single(),
							port1.Device,
							port1));
				}
				else
				{
					project.PhysicalNetwork.AddPortConnection(connection.Up, port1, port2);
				}
			}

			return project;
		}

		/// <summary>
		/// Starts from defaults and overwrites one for each recognised name, compared ignoring
		/// case; unknown names are ignored and a repeated name keeps its last value. Bool, int,
		/// date and time values go through the framework Parse methods, so a malformed value throws
		/// FormatException and stops the load. AdminPassword is not part of the settings object and
		/// leaves through the out parameter.
		/// </summary>
		private IProjectSettings ToProjectSettings(IList<AST.Setting> settings, out string adminPassword)
		{
			adminPassword = "";
			bool autoUpdateSnmp = false;
			string snmpReadCommunity = "";
			// Without a ScheduledBackupStartTime setting the start time is the moment the project
			// is loaded.
			DateTime scheduledBackupStartTime = DateTime.Now;
			TimeSpan scheduledBackupInterval = TimeSpan.Zero;
			bool scheduledBackupEnabled = false;
			int firmwareUpgradeRetryCount = FirmwareUpgradeSettings.DefaultRetryCount;
			TimeSpan firmwareUpgradeNetworkStabilizationTime = FirmwareUpgradeSettings.DefaultNetworkStabilizationTime;
			bool showHostnameAndLocation = false;
			int snmpAutoRefreshInterval = 0;
			AlarmMonitoringSettings alarmMonitoringSettings = new AlarmMonitoringSettings();

			// ScheduledBackupStartTime and AlarmCacheExpirationTime are parsed with the invariant
			// culture, while the other TimeSpan values use TimeSpan.Parse with the current
			// culture; a value such as "01:30:00" reads as 90 minutes either way.
			foreach (var setting in settings)
			{
				if (setting.Name.Equals("AdminPassword", StringComparison.OrdinalIgnoreCase)) adminPassword = setting.Value;
				else if (setting.Name.Equals("AutoUpdateSNMP", StringComparison.OrdinalIgnoreCase)) autoUpdateSnmp = bool.Parse(setting.Value);
				else if (setting.Name.Equals("SnmpReadCommunity", StringComparison.OrdinalIgnoreCase)) snmpReadCommunity = setting.Value;
				else if (setting.Name.Equals("ScheduledBackupStartTime", StringComparison.OrdinalIgnoreCase)) scheduledBackupStartTime = DateTime.Parse(setting.Value, CultureInfo.InvariantCulture);
				else if (setting.Name.Equals("ScheduledBackupInterval", StringComparison.OrdinalIgnoreCase)) scheduledBackupInterval = TimeSpan.Parse(setting.Value);
				else if (setting.Name.Equals("ScheduledBackupEnabled", StringComparison.OrdinalIgnoreCase)) scheduledBackupEnabled = bool.Parse(setting.Value);
				else if (setting.Name.Equals("FirmwareUpgradeRetryCount", StringComparison.OrdinalIgnoreCase)) firmwareUpgradeRetryCount = Int32.Parse(setting.Value);
				else if (setting.Name.Equals("FirmwareUpgradeNetworkStabilizationTime", StringComparison.OrdinalIgnoreCase)) firmwareUpgradeNetworkStabilizationTime = TimeSpan.Parse(setting.Value);
				else if (setting.Name.Equals("ShowHostnameAndLocation", StringComparison.OrdinalIgnoreCase)) showHostnameAndLocation = bool.Parse(setting.Value);
				else if (setting.Name.Equals("SnmpAutoRefreshInterval", StringComparison.OrdinalIgnoreCase)) snmpAutoRefreshInterval = Int32.Parse(setting.Value);
				else if (setting.Name.Equals("AlarmMonitoringEnabled", StringComparison.OrdinalIgnoreCase)) alarmMonitoringSettings.Enabled = bool.Parse(setting.Value);
				else if (setting.Name.Equals("ShouldCombineLinkAndFrntDownAlarms", StringComparison.OrdinalIgnoreCase)) alarmMonitoringSettings.ShouldCombineLinkAndFrntDownAlarms = bool.Parse(setting.Value);
				else if (setting.Name.Equals("AlarmEventLoggingEnabled", StringComparison.OrdinalIgnoreCase)) alarmMonitoringSettings.EventLogging.Enabled = bool.Parse(setting.Value);
				else if (setting.Name.Equals("AlarmEventLinesPerCsvFile", StringComparison.OrdinalIgnoreCase)) alarmMonitoringSettings.EventLogging.LinesPerCsvFile = Int32.Parse(setting.Value);
				else if (setting.Name.Equals("AlarmEventExportDirectoryPath", StringComparison.OrdinalIgnoreCase)) alarmMonitoringSettings.EventLogging.ExportDirectoryPath = setting.Value;
				else if (setting.Name.Equals("AlarmCacheExpirationTime", StringComparison.OrdinalIgnoreCase)) alarmMonitoringSettings.CacheExpirationTime = TimeSpan.Parse(setting.Value, CultureInfo.InvariantCulture);
            }

			// The false argument and the syslog settings (disabled, 2000 retained lines) are fixed
			// here, since the loop reads no setting for them, so they come out the same whatever
			// the file holds.
			return new ProjectSettings(snmpReadCommunity, autoUpdateSnmp, scheduledBackupStartTime, scheduledBackupInterval, scheduledBackupEnabled,
				new FirmwareUpgradeSettings(firmwareUpgradeRetryCount, firmwareUpgradeNetworkStabilizationTime), showHostnameAndLocation, snmpAutoRefreshInterval,
                alarmMonitoringSettings, false, new SyslogSettings { IsEnabled = false, LineRetainCount = 2000 });
		}

		/// <summary>
		/// Returns the model port recorded for a file port id and throws FileLoadException naming
		/// the id when there is none.
		/// </summary>
		private IPort FindPort(int portId, IDictionary<int, IPort> modelPortMemory)
		{
			IPort modelDevice;
			if (!modelPortMemory.TryGetValue(portId, out modelDevice))
			{
				throw new FileLoadException(string.Format("Connection reference to port {0} is invalid. There is no such port.", portId));
			}
			return modelDevice;
		}

		/// <summary>
		/// Classifies the device: a Model starting with MRD or ADSL in any case gives an OEM node,
		/// otherwise a Family equal to DorroZa gives the DorroZa node, otherwise any non-null Model
		/// gives a vendor node, and a device with neither gives an unknown node. The model test
		/// runs first, so Family DorroZa with Model "MRD-1" becomes an OEM node. Each non-DorroZa
		/// branch builds its ports before the node, because the node factory takes the port list.
		/// </summary>
		private INetworkNode ToModel(AST.Device source, ProjectLayout sourceLayout, IDictionary<int, IPort> modelPortMemory, INetwork network)
		{
			var isDorroZaDevice = string.Equals(source.Family, "DorroZa", StringComparison.OrdinalIgnoreCase);

			INetworkNode target;
			if (source.Model != null && (source.Model.StartsWith("MRD", StringComparison.OrdinalIgnoreCase) || source.Model.StartsWith("ADSL", StringComparison.OrdinalIgnoreCase)))
			{
				var modelPorts = new List<IOemPort>();
				foreach (var sourcePortEntry in source.Ports)
				{
					var modelPort = ToModel(m_oemPortFactory, sourcePortEntry.Value);
					// Dictionary.Add throws ArgumentException if another device already used this
					// port id, so port ids must be unique across the whole file.
					modelPortMemory.Add(sourcePortEntry.Key, modelPort);
					modelPorts.Add(modelPort);
				}

				var oemDevice = m_oemDeviceNodeFactory.Create(network, modelPorts);
				oemDevice.ScannedNetwork = source.ScannedNetwork;
				oemDevice.ScannedNetworkMask = source.ScannedNetworkMask;
				oemDevice.ChassisId = source.LldpChassisId == null ? null : ToModel(source.LldpChassisId);
				oemDevice.IPAddress = source.IP;
				oemDevice.ArpMAC = source.ArpMAC;
				oemDevice.DefaultGateway = source.DefaultGateway;
				oemDevice.Family = source.Family;
				oemDevice.Model = source.Model;
				// Firmware text goes through Common.Version.Parse only when present; a missing
				// element leaves FirmwareVersion null.
				oemDevice.FirmwareVersion = source.Firmware == null ? null : Common.Version.Parse(source.Firmware);
				oemDevice.SerialNumber = source.SerialNumber;
				oemDevice.Hostname = source.Hostname;
				oemDevice.Location = source.Location;
				oemDevice.Netmask = source.Netmask;
				oemDevice.SnmpReadCommunity = source.SnmpReadCommunity;
				oemDevice.AdminPassword = source.AdminPassword;

				// Only the values of the Id to VlanId map are added; the file-side Id keys are
				// dropped.
				foreach (var vlanEntry in source.VlanIds)
				{
					oemDevice.VlanIds.Add(vlanEntry.Value);
				}

				target = oemDevice;
			}
			else if (isDorroZaDevice)
			{
				// The DorroZa node is built from the network alone: none of the file's ports,
				// addresses, credentials or VLANs are applied to it, and none of its port ids
				// reach modelPortMemory.
				var dorroZaNode = m_dorroZaNodeFactory.Create(network);
				target = dorroZaNode;
			}
			else if (source.Model != null)
			{
				// Vendor nodes are the only kind that also receive a backup firmware version and
				// an FRNT mode.
				var modelPorts = new List<IVendorPort>();
				foreach (var sourcePortEntry in source.Ports)
				{
					var modelPort = ToModel(m_vendorPortFactory, sourcePortEntry.Value);
					modelPortMemory.Add(sourcePortEntry.Key, modelPort);
					modelPorts.Add(modelPort);
				}

				var vendorDevice = m_vendorDeviceNodeFactory.Create(network, modelPorts);
				vendorDevice.ScannedNetwork = source.ScannedNetwork;
				vendorDevice.ScannedNetworkMask = source.ScannedNetworkMask;
				vendorDevice.ChassisId = source.LldpChassisId == null ? null : ToModel(source.LldpChassisId);
				vendorDevice.IPAddress = source.IP;
				vendorDevice.ArpMAC = source.ArpMAC;
				vendorDevice.DefaultGateway = source.DefaultGateway;
				vendorDevice.Family = source.Family;
				vendorDevice.Model = source.Model;
				vendorDevice.FirmwareVersion = source.Firmware == null ? null : Common.Version.Parse(source.Firmware);
				vendorDevice.FirmwareBackupVersion = source.BackupFirmware == null ? null : Common.Version.Parse(source.BackupFirmware);
				vendorDevice.SerialNumber = source.SerialNumber;
				vendorDevice.FRNTMode = ParseFrntMode(source.FRNT);
				vendorDevice.Hostname = source.Hostname;
				vendorDevice.Location = source.Location;
				vendorDevice.Netmask = source.Netmask;
				vendorDevice.AdminPassword = source.AdminPassword;
				vendorDevice.SnmpReadCommunity = source.SnmpReadCommunity;

				foreach (var vlanEntry in source.VlanIds)
				{
					vendorDevice.VlanIds.Add(vlanEntry.Value);
				}

				target = vendorDevice;
			}
			else
			{
				var modelPorts = new List<IUnknownPort>();
				foreach (var sourcePortEntry in source.Ports)
				{
					var modelPort = ToModel(m_unknownPortFactory, sourcePortEntry.Value);
					modelPortMemory.Add(sourcePortEntry.Key, modelPort);
					modelPorts.Add(modelPort);
				}

				var unknownDevice = m_unknownDeviceNodeFactory.Create(network, modelPorts);
				unknownDevice.ScannedNetwork = source.ScannedNetwork;
				unknownDevice.ScannedNetworkMask = source.ScannedNetworkMask;
				unknownDevice.ChassisId = source.LldpChassisId == null ? null : ToModel(source.LldpChassisId);
				unknownDevice.IPAddress = source.IP;
				unknownDevice.ArpMAC = source.ArpMAC;
				unknownDevice.DefaultGateway = source.DefaultGateway;
				unknownDevice.Family = source.Family;
				unknownDevice.Model = source.Model;
				unknownDevice.FirmwareVersion = source.Firmware == null ? null : Common.Version.Parse(source.Firmware);
				unknownDevice.SerialNumber = source.SerialNumber;
				unknownDevice.Hostname = source.Hostname;
				unknownDevice.Location = source.Location;
				unknownDevice.Netmask = source.Netmask;
				unknownDevice.AdminPassword = source.AdminPassword;
				unknownDevice.SnmpReadCommunity = source.SnmpReadCommunity;

				foreach (var vlanEntry in source.VlanIds)
				{
					unknownDevice.VlanIds.Add(vlanEntry.Value);
				}

				target = unknownDevice;
			}

			// Position is applied to every kind of node, including the DorroZa node, as a Point
			// built from the integer layout coordinates.
			if (sourceLayout != null)
				target.Position = new Point(sourceLayout.X, sourceLayout.Y);

			return target;
		}

		/// <summary>
		/// Tries the FrntMode member name first, case-sensitively, so "Member" matches but "member"
		/// does not, then the three FRNT_ spellings, and falls back to None for anything else,
		/// including a missing FRNT element. Enum.TryParse also accepts numeric strings, so "7"
		/// yields the FrntMode with underlying value 7 even if no member has it.
		/// </summary>
		private static FrntMode ParseFrntMode(string frntMode)
		{
			FrntMode parsedFrntMode;

			if (Enum.TryParse(frntMode, out parsedFrntMode))
				return parsedFrntMode;
			if (frntMode == "FRNT_FOCAL_POINT")
				return FrntMode.FocalPoint;
			if (frntMode == "FRNT_MEMBER")
				return FrntMode.Member;
			if (frntMode == "FRNT_DISABLED")
				return FrntMode.Disabled;
			
			return FrntMode.None;
		}

		/// <summary>
		/// Maps each chassis-id type to the matching Common.LldpChassisId factory, passing the text
		/// value unchanged. The default branch is reachable because Enum.Parse in
		/// ParseLldpChassisId accepts numeric strings outside the named members.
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
		/// The port name, and from it the port type, comes from
		/// PortNameParser.ParseSingleTaldeVik4xPort applied to the Description with
		/// PortType.Ethernet; the physical layer is always EthernetCopper. This factory takes
		/// IsManuallyAdded before PortNumber, unlike the OEM and unknown port factories.
		/// </summary>
		private IVendorPort ToModel(IVendorPortFactory vendorPortFactory, AST.Port source)
		{
			var portName = PortNameParser.ParseSingleTaldeVik4xPort(source.Description, PortType.Ethernet);

			var modelPort = vendorPortFactory.Create(
				portName,
				portName.Type,
				ToModel(source.LldpPortId),
                source.IsManuallyAdded,
                source.PortNumber ,
				PhysicalLayer.EthernetCopper,
                source.InterfaceIndex);
			
			return modelPort;
		}
		/// <summary>
		/// Same name and LLDP handling as the vendor overload, but the OEM factory takes PortNumber
		/// before IsManuallyAdded.
		/// </summary>
		private IOemPort ToModel(IOemPortFactory oemPortFactory, AST.Port source)
		{
			var portName = PortNameParser.ParseSingleTaldeVik4xPort(source.Description, PortType.Ethernet);

			var modelPort = oemPortFactory.Create(
				portName,
				portName.Type,
				ToModel(source.LldpPortId),
				source.PortNumber,
                source.IsManuallyAdded,
                PhysicalLayer.EthernetCopper,
                source.InterfaceIndex);

			return modelPort;
		}

		/// <summary>
		/// Same conversion as the OEM overload, producing a port for devices with no Model and no
		/// DorroZa family.
		/// </summary>
		private IUnknownPort ToModel(IUnknownPortFactory unknownPortFactory, AST.Port source)
		{
			var portName = PortNameParser.ParseSingleTaldeVik4xPort(source.Description, PortType.Ethernet);

			var modelPort = unknownPortFactory.Create(
				portName,
				portName.Type,
				ToModel(source.LldpPortId),
				source.PortNumber,
				source.IsManuallyAdded,
                PhysicalLayer.EthernetCopper,
                source.InterfaceIndex);

			return modelPort;
		}

		/// <summary>
		/// Maps each port-id type to the matching Common.LldpPortId factory; the port set has
		/// AgentCircuitId where the chassis set has ChassisComponent, and a numeric type outside
		/// the named members reaches the default branch.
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
	}
}
