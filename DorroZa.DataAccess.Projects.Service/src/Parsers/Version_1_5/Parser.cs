/*
 * Reads a version 1.5 project XML document into intermediate AST records and then builds the
 * application's project model from them through injected factories. Parse checks the Project root
 * and gathers settings, devices (with ports, VLANs, LLDP ids and baseline), connections and
 * per-node layout positions, and only then calls ToModel. ToModel creates the project from the
 * settings and converts every device, filling a shared map from file port ids to model ports. It
 * then gives the project-wide admin password to nodes that have none, and last resolves each
 * connection through that port map. Encrypted setting and device values are AES-decrypted with the
 * class's static key and IV, and Serialize is not supported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Xml.Linq;
using DorroZa.Common;
using DorroZa.DataAccess.Projects.Service.Parsers.Version_1_5.AST;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using Device = DorroZa.DataAccess.Projects.Service.Parsers.Version_1_5.AST.Device;
using DeviceBaseline = DorroZa.DataAccess.Projects.Service.Parsers.Version_1_5.AST.DeviceBaseline;
using LldpChassisId = DorroZa.Common.LldpChassisId;
using LldpChassisIdType = DorroZa.DataAccess.Projects.Service.Parsers.Version_1_5.AST.LldpChassisIdType;
using LldpPortId = DorroZa.Common.LldpPortId;
using LldpPortIdType = DorroZa.DataAccess.Projects.Service.Parsers.Version_1_5.AST.LldpPortIdType;
using Port = DorroZa.DataAccess.Projects.Service.Parsers.Version_1_5.AST.Port;
using Version = DorroZa.Common.Version;
using Connection = DorroZa.DataAccess.Projects.Service.Parsers.Version_1_5.AST.Connection;
using Project = DorroZa.DataAccess.Projects.Service.Parsers.Version_1_5.AST.Project;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_5
{
  /// <summary>
  /// A read-only IProjectParser. Parse returns a model and Serialize always throws. The only
  /// per-call state is local to Parse and ToModel, so the factory fields are the only things an
  /// instance holds.
  /// </summary>
  public class Parser : IProjectParser
  {
    /// <summary>
    /// Factories used only by the AST-to-model step. Which node and port factory pair handles a
    /// device depends on its Model and Family, as chosen in ToModel(Device, ...).
    /// </summary>
    private readonly IProjectFactory m_projectFactory;
    private readonly IVendorDeviceNodeFactory m_vendorDeviceNodeFactory;
    private readonly IVendorPortFactory m_vendorPortFactory;
    private readonly IOemDeviceNodeFactory m_oemDeviceNodeFactory;
    private readonly IOemPortFactory m_oemPortFactory;
    /// <summary>
    /// Builds the node that has no ports of its own and that connections fall back to when one
    /// end's port id is unknown.
    /// </summary>
    private readonly IDorroZaNodeFactory m_dorroZaNodeFactory;
    private readonly IUnknownDeviceNodeFactory m_unknownDeviceNodeFactory;
    /// <summary>
    /// Builds the connection used when only one side of a file connection resolves to a known port.
    /// </summary>
    private readonly IDorroZaConnectionFactory m_dorroZaConnectionFactory;
    private readonly IUnknownPortFactory m_unknownPortFactory;

    /// <summary>
    /// Every factory is required, and a null argument throws ArgumentNullException naming that
    /// parameter, so an instance never holds a missing factory.
    /// </summary>
    public Parser(IProjectFactory projectFactory,
      IVendorDeviceNodeFactory vendorDeviceNodeFactory,
      IVendorPortFactory vendorPortFactory, IOemDeviceNodeFactory oemDeviceNodeFactory,
      IOemPortFactory oemPortFactory, IDorroZaNodeFactory dorroZaNodeFactory,
      IUnknownDeviceNodeFactory unknownDeviceNodeFactory,
      IDorroZaConnectionFactory dorroZaConnectionFactory,
      IUnknownPortFactory unknownPortFactory)
    {
      if (projectFactory == null) throw new ArgumentNullException("projectFactory");
      if (vendorDeviceNodeFactory == null) throw new ArgumentNullException("vendorDeviceNodeFactory");
      if (vendorPortFactory == null) throw new ArgumentNullException("vendorPortFactory");
      if (oemDeviceNodeFactory == null) throw new ArgumentNullException("oemDeviceNodeFactory");
      if (oemPortFactory == null) throw new ArgumentNullException("oemPortFactory");
      if (dorroZaNodeFactory == null) throw new ArgumentNullException("dorroZaNodeFactory");
      if (unknownDeviceNodeFactory == null) throw new ArgumentNullException("unknownDeviceNodeFactory");
      if (dorroZaConnectionFactory == null) throw new ArgumentNullException("dorroZaConnectionFactory");
      if (unknownPortFactory == null) throw new ArgumentNullException("unknownPortFactory");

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
    /// A null document throws ArgumentNullException, and a missing root or one not named Project
    /// throws ArgumentException. workingDirectory is not read here and is only passed on to the
    /// project factory.
    /// </summary>
    public IProject Parse(string workingDirectory, XDocument document)
    {
      if (document == null) throw new ArgumentNullException("document");
      if (document.Root == null || document.Root.Name != "Project") throw new ArgumentException("Invalid project - Project root tag is missing.");

      // ToList and ToDictionary force the lazy iterators at once, so malformed XML fails here
      // before any model object exists. Duplicate device Ids or duplicate layout Node ids make
      // ToDictionary throw ArgumentException.
      var project = new Project
                    {
                      Settings = ParseProjectSettings(document.Root).ToList(),
                      Devices = ParseDevices(document.Root).ToDictionary(kvp => kvp.Key, kvp => kvp.Value),
                      Connections = ParseConnections(document.Root).ToList(),
                      Layouts = ParseLayout(document.Root).ToDictionary(kvp => kvp.Key, kvp => kvp.Value)
                    };

      return ToModel(workingDirectory, project);
    }

    #region SerializationAndDeserialization

    /// <summary>
    /// Base64-decodes cipherText, decrypts it with AES using the static key and IV (AesManaged
    /// defaults to CBC with PKCS7 padding), reads the plaintext as text and converts it to T with
    /// ValueParser.Parse. Bad Base64 throws FormatException, and wrong key material or corrupt data
    /// surfaces as CryptographicException while the stream is read.
    /// </summary>
    private T DecryptValue<T>(string cipherText)
    {
      using (var aes = new AesManaged())
      using (ICryptoTransform decryptor = aes.CreateDecryptor(s_cryptoKey, s_cryptoInitializationVector))
      using (var cipherTextStream = new MemoryStream(Convert.FromBase64String(cipherText)))
      using (var cryptoStream = new CryptoStream(cipherTextStream, decryptor, CryptoStreamMode.Read))
      using (var sr = new StreamReader(cryptoStream))
      {
        // ReadToEnd drives the whole decryption, and the variable holds the plaintext, not cipher
        // text.
        var encryptedContent = sr.ReadToEnd();
        return (T)ValueParser.Parse(encryptedContent, typeof(T));
      }
    }

    /// <summary>
    /// Lazily yields one record per Connections/Connection element, and nothing when Connections is
    /// absent. Port ids are not checked here; ToModel resolves them against the ports of all
    /// devices.
    /// </summary>
    private IEnumerable<Connection> ParseConnections(XElement projectElement)
    {
      XElement connectionsElement = projectElement.Element("Connections");
      if (connectionsElement != null)
      {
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
    }

    /// <summary>
    /// Yields node id to position pairs from Layout/Position. Each device Id needs a matching Node
    /// entry because ToModel throws for a device without one, while positions for ids with no
    /// device are simply never looked up.
    /// </summary>
    private IEnumerable<KeyValuePair<int, Layout>> ParseLayout(XElement projectElement)
    {
      XElement layoutElement = projectElement.Element("Layout");
      if (layoutElement != null)
      {
        foreach (XElement positionElement in layoutElement.Elements("Position"))
        {
          yield return new KeyValuePair<int, Layout>(positionElement.GetAttributeValue<int>("Node"),
            new Layout
            {
              X = positionElement.GetAttributeValue<int>("X"),
              Y = positionElement.GetAttributeValue<int>("Y")
            });
        }
      }
    }

    /// <summary>
    /// Lazily yields one keyed device per Devices/Device element, or nothing when Devices is
    /// absent.
    /// </summary>
    private IEnumerable<KeyValuePair<int, Device>> ParseDevices(XElement projectElement)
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
    /// Keys the device by its Id attribute, and Active defaults to true when its element is
    /// missing. SnmpReadCommunity and AdminPassword are stored encrypted and decrypted only when
    /// present; when absent they become an empty string rather than null. Ports, VLANs, chassis id
    /// and baseline come from child elements of this same device element.
    /// </summary>
    private KeyValuePair<int, Device> ParseDevice(XElement deviceElement)
    {
      return new KeyValuePair<int, Device>(deviceElement.GetAttributeValue<int>("Id"),
        new Device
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
          LldpChassisId = ParseLldpChassisId(deviceElement),
          VlanIds = ParseVlans(deviceElement).ToDictionary(kvp => kvp.Key, kvp => kvp.Value),
          Baseline = ParseDeviceBaseline(deviceElement.Element("Baseline"))
        });

    }

    /// <summary>
    /// Always returns a non-null DeviceBaseline, whose BackupBaseline is null when the Baseline
    /// element or its child is missing. This is why ToModel can read source.Baseline.BackupBaseline
    /// without a null check.
    /// </summary>
    private DeviceBaseline ParseDeviceBaseline(XElement deviceBaselineElement)
    {
      return new DeviceBaseline
             {
               BackupBaseline = deviceBaselineElement != null ? deviceBaselineElement.GetOptionalElementValue<string>("BackupBaseline") : null
             };
    }

    /// <summary>
    /// The LldpChassisId element is optional and gives null when absent, but when present it must
    /// carry a Type attribute or FileLoadException is thrown. Type is matched case-insensitively,
    /// so "macaddress" and "MacAddress" both parse. Enum.Parse also accepts numeric text, and an
    /// unknown name throws ArgumentException. Value is the element's text content.
    /// </summary>
    private AST.LldpChassisId ParseLldpChassisId(XElement deviceElement)
    {
      XElement lldpChassisIdElement = deviceElement.Element("LldpChassisId");
      if (lldpChassisIdElement == null) return null;

      XAttribute lldpChassisIdTypeAttribute = lldpChassisIdElement.Attribute("Type");
      if (lldpChassisIdTypeAttribute == null) throw new FileLoadException(string.Format("Element '{0}' does not have the Type attribute.", lldpChassisIdElement.GetElementPath()));

      return new AST.LldpChassisId
             {
               Type = (LldpChassisIdType)Enum.Parse(typeof(LldpChassisIdType), lldpChassisIdTypeAttribute.Value, true),
               Value = lldpChassisIdElement.Value
             };
    }

    /// <summary>
    /// Yields entry Id to VLAN number pairs. Only the numbers reach the model, so the Ids serve to
    /// key the dictionary, and a repeated Id throws in ToDictionary.
    /// </summary>
    private IEnumerable<KeyValuePair<int, int>> ParseVlans(XElement deviceElement)
    {
      XElement vlansElement = deviceElement.Element("Vlans");
      if (vlansElement != null)
      {
        foreach (XElement vlanElement in vlansElement.Elements("Vlan"))
        {
          yield return ParseVlan(vlanElement);
        }
      }
    }

    /// <summary>
    /// Passes 0 as the default VlanId, so a Vlan element with Id="3" and no VlanId child is meant
    /// to produce the pair (3, 0).
    /// </summary>
    private KeyValuePair<int, int> ParseVlan(XElement vlanElement)
    {
      return new KeyValuePair<int, int>(vlanElement.GetAttributeValue<int>("Id"), vlanElement.GetElementValue("VlanId", 0));
    }

    /// <summary>
    /// Lazily yields one keyed port per Ports/Port element, and nothing when Ports is absent, so a
    /// device can legally have no ports.
    /// </summary>
    private IEnumerable<KeyValuePair<int, Port>> ParsePorts(XElement deviceElement)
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
    /// LldpPortId and PortName are mandatory and throw FileLoadException when missing. PortNumber
    /// and InterfaceIndex fall back to 0 and IsManuallyAdded falls back to false.
    /// </summary>
    private KeyValuePair<int, Port> ParsePort(XElement portElement)
    {
      return new KeyValuePair<int, Port>(portElement.GetAttributeValue<int>("Id"),
        new Port
        {
          LldpPortId = ParseLldpPortId(portElement),
          PortName = ParsePortName(portElement),
          Speed = portElement.GetOptionalElementValue<string>("Speed"),
          Duplex = portElement.GetOptionalElementValue<string>("Duplex"),
          PortNumber = portElement.GetElementValue("PortNumber", 0),
          InterfaceIndex = portElement.GetElementValue("InterfaceIndex", 0),
          IsManuallyAdded = portElement.GetOptionalElementValue("IsManuallyAdded", defaultValue: false),
        });
    }

    /// <summary>
    /// Type must name a PortType member and, unlike the LLDP types, is parsed case-sensitively.
    /// Number is required, Slot gives null when absent, and Prefix falls back to null. The result
    /// is always a SingleTaldeVik4xPortName, whatever kind of device owns the port.
    /// </summary>
    private TypedSinglePortName ParsePortName(XElement portElement)
    {
      XElement portNameElement = portElement.Element("PortName");
      if (portNameElement == null) throw new FileLoadException(string.Format("Element '{0}' does not have the PortName subelement.", portElement.GetElementPath()));

      var type = (PortType)Enum.Parse(typeof(PortType), portNameElement.GetAttributeValue<string>("Type"));
      var number = portNameElement.GetAttributeValue<uint>("Number");
      uint? slot = portNameElement.GetNullableAttributeValue<uint>("Slot");
      string prefix = portNameElement.GetAttributeValue<string>("Prefix", null);

      return new SingleTaldeVik4xPortName(type, prefix, slot, number);
    }

    /// <summary>
    /// Both the LldpPortId element and its Type attribute are required and each throws
    /// FileLoadException naming the element path. Type is parsed case-insensitively and Value is
    /// the element's text.
    /// </summary>
    private AST.LldpPortId ParseLldpPortId(XElement portElement)
    {
      XElement lldpPortIdElement = portElement.Element("LldpPortId");
      if (lldpPortIdElement == null) throw new FileLoadException(string.Format("Element '{0}' does not have the LldpPortId subelement.", portElement.GetElementPath()));

      XAttribute lldpPortIdTypeAttribute = lldpPortIdElement.Attribute("Type");
      if (lldpPortIdTypeAttribute == null) throw new FileLoadException(string.Format("Element '{0}' does not have the Type attribute.", lldpPortIdElement.GetElementPath()));

      return new AST.LldpPortId
             {
               Type = (LldpPortIdType)Enum.Parse(typeof(LldpPortIdType), lldpPortIdTypeAttribute.Value, ignoreCase: true),
               Value = lldpPortIdElement.Value
             };
    }

    /// <summary>
    /// Each Setting needs a Name plus a Value or an EncryptedValue attribute. When both are present
    /// the plain Value wins and EncryptedValue is never decrypted; when neither is present
    /// FileLoadException reports the element path.
    /// </summary>
    private IEnumerable<Setting> ParseProjectSettings(XElement projectElement)
    {
      XElement settingsElement = projectElement.Element("Settings");
      if (settingsElement != null)
      {
        foreach (XElement settingElement in settingsElement.Elements("Setting"))
        {
          string name = settingElement.GetAttributeValue<string>("Name");
          string value = settingElement.GetOptionalAttributeValue<string>("Value");
          string encryptedValue = settingElement.GetOptionalAttributeValue<string>("EncryptedValue");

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
    /// Always throws NotSupportedException, because this class only reads the format.
    /// </summary>
    public XDocument Serialize(IProject project)
    {
      throw new NotSupportedException("Serialization is not supported by this project format version.");
    }

    #endregion

    #region AstToModelTransformation

    /// <summary>
    /// The order of steps matters. Settings come first because the project factory needs them.
    /// Devices come next and fill modelPortMemory, then the admin-password fallback runs over every
    /// device node. Connections come last because they look up ports registered during the device
    /// pass.
    /// </summary>
    private IProject ToModel(string workingDirectory, Project source)
    {
      string adminPassword;
      // The AdminPassword setting is returned separately and not kept in the settings object; it
      // is applied to individual devices below.
      IProject dest = m_projectFactory.Create(workingDirectory, ToProjectSettings(source.Settings, out adminPassword));

      // Maps file port ids to model ports across all devices. Port ids must be unique in the whole
      // project, since Dictionary.Add in the device conversion throws ArgumentException on a
      // repeat.
      IDictionary<int, IPort> modelPortMemory = new Dictionary<int, IPort>();
      foreach (var deviceKvp in source.Devices)
      {
        Layout layout;
        // A Device with Id 7 but no Position with Node 7 aborts the whole load with
        // FileLoadException.
        if (!source.Layouts.TryGetValue(deviceKvp.Key, out layout))
          throw new FileLoadException(string.Format("Node with id = {0} is missing layout information.", deviceKvp.Key));

        dest.PhysicalNetwork.AddOrUpdateNode(ToModel(deviceKvp.Value, layout, modelPortMemory, dest.PhysicalNetwork), false);
      }

      // A non-empty project password fills in only devices whose own password is null or empty, so
      // a password stored on a device always takes precedence.
      if (!string.IsNullOrEmpty(adminPassword))
      {
        foreach (IDeviceNode deviceNode in dest.PhysicalNetwork.Nodes.OfType<IDeviceNode>())
        {
          if (string.IsNullOrEmpty(deviceNode.AdminPassword))
            deviceNode.AdminPassword = adminPassword;
        }
      }

      foreach (Connection connection in source.Connections)
      {
        // The ContainsKey guard means FindPort cannot throw here; an unknown id becomes null
        // instead.
        IPort port1 = modelPortMemory.ContainsKey(connection.Port1Id) ? FindPort(connection.Port1Id, modelPortMemory) : null;
        IPort port2 = modelPortMemory.ContainsKey(connection.Port2Id) ? FindPort(connection.Port2Id, modelPortMemory) : null;

        // Both ends unknown is an error. Exactly one unknown end is treated as a link from the
        // known port to the project's IDorroZaNode.
        if (port1 == null && port2 == null)
          throw new FileLoadException(string.Format("Invalid connection between non existing ports {0} and {1}", connection.Port1Id, connection.Port2Id));

        if (port1 == null)
        {
          // Single() needs exactly one IDorroZaNode in the network, and zero or several throw
          // InvalidOperationException. The file's Up flag is not passed on this path.
          dest.PhysicalNetwork.AddConnection(m_dorroZaConnectionFactory.Create(dest.PhysicalNetwork.Nodes.OfType<IDorroZaNode>().Single(), port2.Device, port2));
        }
        else if (port2 == null)
        {
          dest.PhysicalNetwork.AddConnection(m_dorroZaConnectionFactory.Create(dest.PhysicalNetwork.Nodes.OfType<IDorroZaNode>().Single(), port1.Device, port1));
        }
        else
        {
          // Both ports are known, so a port-to-port link is added with the Up flag from the file.
          dest.PhysicalNetwork.AddPortConnection(connection.Up, port1, port2);
        }
      }

      return dest;
    }

    /// <summary>
    /// Starts each value at a default and overrides it from the matching setting. Names compare
    /// case-insensitively, unknown names are ignored, and a repeated name takes its last value.
    /// Values are parsed strictly, so AutoUpdateSNMP="yes" throws FormatException from bool.Parse.
    /// </summary>
    private IProjectSettings ToProjectSettings(IList<Setting> settings, out string adminPassword)
    {
      adminPassword = "";
      bool autoUpdateSNMP = false;
      string snmpReadCommunity = "";
      // Without a ScheduledBackupStartTime setting, the start time is the local time at load.
      DateTime scheduledBackupStartTime = DateTime.Now;
      TimeSpan scheduledBackupInterval = TimeSpan.Zero;
      bool scheduledBackupEnabled = false;
      int firmwareUpgradeRetryCount = FirmwareUpgradeSettings.DefaultRetryCount;
      TimeSpan firmwareUpgradeNetworkStabilizationTime = FirmwareUpgradeSettings.DefaultNetworkStabilizationTime;
      bool showHostnameAndLocation = false;
      int pollingIntervalInMinutes = 0;
      // Alarm values are written straight into this object as they are met, so any alarm setting
      // not present keeps the AlarmMonitoringSettings defaults.
      var alarmSettings = new AlarmMonitoringSettings();

      foreach (var setting in settings)
      {
        // ScheduledBackupStartTime and AlarmCacheExpirationTime are parsed with the invariant
        // culture. The other TimeSpan and int values use the current culture.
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
          scheduledBackupEnabled = bool.Parse(setting.Value);
        else if (setting.Name.Equals("FirmwareUpgradeRetryCount", StringComparison.OrdinalIgnoreCase))
          firmwareUpgradeRetryCount = int.Parse(setting.Value);
        else if (setting.Name.Equals("FirmwareUpgradeNetworkStabilizationTime", StringComparison.OrdinalIgnoreCase))
          firmwareUpgradeNetworkStabilizationTime = TimeSpan.Parse(setting.Value);
        else if (setting.Name.Equals("ShowHostnameAndLocation", StringComparison.OrdinalIgnoreCase))
          showHostnameAndLocation = bool.Parse(setting.Value);
        else if (setting.Name.Equals("SnmpAutoRefreshInterval", StringComparison.OrdinalIgnoreCase))
          pollingIntervalInMinutes = int.Parse(setting.Value);
        else if (setting.Name.Equals("AlarmMonitoringEnabled", StringComparison.OrdinalIgnoreCase))
          alarmSettings.Enabled = bool.Parse(setting.Value);
        else if (setting.Name.Equals("ShouldCombineLinkAndFrntDownAlarms", StringComparison.OrdinalIgnoreCase))
          alarmSettings.ShouldCombineLinkAndFrntDownAlarms = bool.Parse(setting.Value);
        else if (setting.Name.Equals("AlarmEventLoggingEnabled", StringComparison.OrdinalIgnoreCase))
          alarmSettings.EventLogging.Enabled = bool.Parse(setting.Value);
        else if (setting.Name.Equals("AlarmEventLinesPerCsvFile", StringComparison.OrdinalIgnoreCase))
          alarmSettings.EventLogging.LinesPerCsvFile = int.Parse(setting.Value);
        else if (setting.Name.Equals("AlarmEventExportDirectoryPath", StringComparison.OrdinalIgnoreCase))
          alarmSettings.EventLogging.ExportDirectoryPath = setting.Value;
        else if (setting.Name.Equals("AlarmCacheExpirationTime", StringComparison.OrdinalIgnoreCase))
          alarmSettings.CacheExpirationTime = TimeSpan.Parse(setting.Value, CultureInfo.InvariantCulture);
      }

      // The SnmpAutoRefreshInterval minutes are widened to decimal, so 5 becomes 5m. The tenth
      // argument is always false and syslog is always disabled with 2000 retained lines, because
      // no setting read here changes them.
      return new ProjectSettings(snmpReadCommunity, autoUpdateSNMP, scheduledBackupStartTime, scheduledBackupInterval,
        scheduledBackupEnabled, new FirmwareUpgradeSettings(firmwareUpgradeRetryCount, firmwareUpgradeNetworkStabilizationTime),
        showHostnameAndLocation, (decimal)pollingIntervalInMinutes, alarmSettings, false, new SyslogSettings() { IsEnabled = false, LineRetainCount = 2000 });
    }

    /// <summary>
    /// Returns the model port for a file port id, or throws FileLoadException naming the id.
    /// </summary>
    private IPort FindPort(int portId, IDictionary<int, IPort> modelPortMemory)
    {
      IPort port;
      if (!modelPortMemory.TryGetValue(portId, out port))
        throw new FileLoadException(string.Format("Connection reference to port {0} is invalid. There is no such port.", portId));

      return port;
    }

    /// <summary>
    /// Picks the node kind by precedence. A Model starting with either prefix below
    /// (case-insensitive) gives an OEM node even when isDorroZa is true. Otherwise isDorroZa gives
    /// the m_dorroZaNodeFactory node, any other non-null Model gives a vendor node, and a null
    /// Model gives the unknown kind. For example, isDorroZa with Model "X" gives the
    /// m_dorroZaNodeFactory node, while Family null with Model "X" gives a vendor node.
    /// </summary>
    private INetworkNode ToModel(Device source, Layout sourceLayout, IDictionary<int, IPort> modelPortMemory, INetwork network)
    {
      bool isDorroZa = string.Equals(source.Family, "DorroZa", StringComparison.OrdinalIgnoreCase);

      INetworkNode dest;
      // Each port is registered in modelPortMemory as it is built, before its node exists, and the
      // factory then receives the complete list.
      if (source.Model != null && (source.Model.StartsWith("MRD", StringComparison.OrdinalIgnoreCase) || source.Model.StartsWith("ADSL", StringComparison.OrdinalIgnoreCase)))
      {
        var modelPorts = new List<IOemPort>();
        foreach (var portKvp in source.Ports)
        {
          IOemPort modelPort = ToModel(m_oemPortFactory, portKvp.Value);
          modelPortMemory.Add(portKvp.Key, modelPort);
          modelPorts.Add(modelPort);
        }

        var deviceNode = m_oemDeviceNodeFactory.Create(network, modelPorts);
        deviceNode.ScannedNetwork = source.ScannedNetwork;
        deviceNode.ScannedNetworkMask = source.ScannedNetworkMask;
        deviceNode.ChassisId = source.LldpChassisId == null ? null : ToModel(source.LldpChassisId);
        deviceNode.IPAddress = source.IP;
        deviceNode.ArpMAC = source.ArpMAC;
        deviceNode.DefaultGateway = source.DefaultGateway;
        deviceNode.Family = source.Family;
        deviceNode.Model = source.Model;
        // Firmware stays null when absent. Backup firmware and FRNT mode are not applied on this
        // branch, unlike the vendor branch.
        deviceNode.FirmwareVersion = source.Firmware == null ? (Version)null : Version.Parse(source.Firmware);
        deviceNode.SerialNumber = source.SerialNumber;
        deviceNode.Hostname = source.Hostname;
        deviceNode.Location = source.Location;
        deviceNode.Netmask = source.Netmask;
        deviceNode.SnmpReadCommunity = source.SnmpReadCommunity;
        deviceNode.AdminPassword = source.AdminPassword;
        // Baseline is never null here because ParseDeviceBaseline always returns an object.
        deviceNode.Baseline.BackupBaseline = source.Baseline.BackupBaseline;
        // Only the VLAN numbers are kept and the entry Ids are dropped.
        foreach (KeyValuePair<int, int> vlanId in source.VlanIds)
        {
          deviceNode.VlanIds.Add(vlanId.Value);
        }
        dest = deviceNode;
      }
      else if (isDorroZa)
      {
        // This node takes no ports, addresses, passwords or VLANs from the file. Ports listed
        // under such a device never enter modelPortMemory, so a connection naming one of them
        // takes the single-unknown-end path and links to this node.
        var deviceNode = m_dorroZaNodeFactory.Create(network);
        dest = deviceNode;
      }
      else if (source.Model != null)
      {
        var modelPorts = new List<IVendorPort>();
        foreach (var portKvp in source.Ports)
        {
          IVendorPort modelPort = ToModel(m_vendorPortFactory, portKvp.Value);
          modelPortMemory.Add(portKvp.Key, modelPort);
          modelPorts.Add(modelPort);
        }

        var deviceNode = m_vendorDeviceNodeFactory.Create(network, modelPorts);
        deviceNode.ScannedNetwork = source.ScannedNetwork;
        deviceNode.ScannedNetworkMask = source.ScannedNetworkMask;
        deviceNode.ChassisId = source.LldpChassisId == null ? null : ToModel(source.LldpChassisId);
        deviceNode.IPAddress = source.IP;
        deviceNode.ArpMAC = source.ArpMAC;
        deviceNode.DefaultGateway = source.DefaultGateway;
        deviceNode.Family = source.Family;
        deviceNode.Model = source.Model;
        deviceNode.FirmwareVersion = source.Firmware == null ? (Version)null : Version.Parse(source.Firmware);
        // Only the vendor branch reads BackupFirmware.
        deviceNode.FirmwareBackupVersion = source.BackupFirmware == null ? (Version)null : Version.Parse(source.BackupFirmware);
        deviceNode.SerialNumber = source.SerialNumber;
        // An absent FRNT value gives FrntMode.None through ParseFrntMode.
        deviceNode.FRNTMode = ParseFrntMode(source.FRNT);
        deviceNode.Hostname = source.Hostname;
        deviceNode.Location = source.Location;
        deviceNode.Netmask = source.Netmask;
        deviceNode.AdminPassword = source.AdminPassword;
        deviceNode.SnmpReadCommunity = source.SnmpReadCommunity;
        deviceNode.Baseline.BackupBaseline = source.Baseline.BackupBaseline;
        foreach (KeyValuePair<int, int> vlanId in source.VlanIds)
        {
          deviceNode.VlanIds.Add(vlanId.Value);
        }

        dest = deviceNode;
      }
      else
      {
        // Fallback for a null Model that is not the isDorroZa family. Ports are registered the
        // same way, but no baseline is copied.
        var modelPorts = new List<IUnknownPort>();
        foreach (var portKvp in source.Ports)
        {
          IUnknownPort modelPort = ToModel(m_unknownPortFactory, portKvp.Value);
          modelPortMemory.Add(portKvp.Key, modelPort);
          modelPorts.Add(modelPort);
        }

        var deviceNode = m_unknownDeviceNodeFactory.Create(network, modelPorts);
        deviceNode.ScannedNetwork = source.ScannedNetwork;
        deviceNode.ScannedNetworkMask = source.ScannedNetworkMask;
        deviceNode.ChassisId = source.LldpChassisId == null ? null : ToModel(source.LldpChassisId);
        deviceNode.IPAddress = source.IP;
        deviceNode.ArpMAC = source.ArpMAC;
        deviceNode.DefaultGateway = source.DefaultGateway;
        deviceNode.Family = source.Family;
        deviceNode.Model = source.Model;
        deviceNode.FirmwareVersion = source.Firmware == null ? (Version)null : Version.Parse(source.Firmware);
        deviceNode.SerialNumber = source.SerialNumber;
        deviceNode.Hostname = source.Hostname;
        deviceNode.Location = source.Location;
        deviceNode.Netmask = source.Netmask;
        deviceNode.AdminPassword = source.AdminPassword;
        deviceNode.SnmpReadCommunity = source.SnmpReadCommunity;
        foreach (KeyValuePair<int, int> vlanId in source.VlanIds)
        {
          deviceNode.VlanIds.Add(vlanId.Value);
        }
        dest = deviceNode;
      }

      // Applies the layout position to whichever node kind was built.
      if (sourceLayout != null)
        dest.Position = new Point(sourceLayout.X, sourceLayout.Y);

      return dest;
    }

    /// <summary>
    /// Tries FrntMode member names first (case-sensitive, with numeric text also accepted by
    /// Enum.TryParse), then three fixed device strings, and otherwise returns None. Null gives
    /// None, and "FRNT_MEMBER" maps to Member.
    /// </summary>
    private static FrntMode ParseFrntMode(string frntMode)
    {
      FrntMode beFrntMode;
      if (Enum.TryParse(frntMode, out beFrntMode)) return beFrntMode;

      if (frntMode == "FRNT_FOCAL_POINT") return FrntMode.FocalPoint;
      if (frntMode == "FRNT_MEMBER") return FrntMode.Member;
      if (frntMode == "FRNT_DISABLED") return FrntMode.Disabled;

      return FrntMode.None;
    }

    /// <summary>
    /// Maps each AST chassis id type to the factory method of the same name on the common
    /// LldpChassisId. A numeric Type outside the enum, which Enum.Parse accepts, reaches the
    /// default and throws ArgumentException.
    /// </summary>
    private LldpChassisId ToModel(AST.LldpChassisId chassisId)
    {
      switch (chassisId.Type)
      {
        case LldpChassisIdType.Reserved: return LldpChassisId.Reserved(chassisId.Value);
        case LldpChassisIdType.InterfaceAlias: return LldpChassisId.InterfaceAlias(chassisId.Value);
        case LldpChassisIdType.PortComponent: return LldpChassisId.PortComponent(chassisId.Value);
        case LldpChassisIdType.MacAddress: return LldpChassisId.MacAddress(chassisId.Value);
        case LldpChassisIdType.NetworkAddress: return LldpChassisId.NetworkAddress(chassisId.Value);
        case LldpChassisIdType.InterfaceName: return LldpChassisId.InterfaceName(chassisId.Value);
        case LldpChassisIdType.ChassisComponent: return LldpChassisId.ChassisComponent(chassisId.Value);
        case LldpChassisIdType.LocallyAssigned: return LldpChassisId.LocallyAssigned(chassisId.Value);

        default:
          throw new ArgumentException(string.Format("Unknown LLDP chassis id type: {0}", chassisId.Type), "chassisId");
      }
    }

    /// <summary>
    /// Unlike the OEM and unknown factories, this one takes IsManuallyAdded before PortNumber. The
    /// physical layer is always EthernetCopper.
    /// </summary>
    private IVendorPort ToModel(IVendorPortFactory vendorPortFactory, Port source)
    {
      return vendorPortFactory.Create(
        source.PortName,
        source.PortName.Type,
        ToModel(source.LldpPortId),
        source.IsManuallyAdded,
        source.PortNumber,
        physicalLayer: PhysicalLayer.EthernetCopper,
        interfaceIndex: source.InterfaceIndex
        );
    }

    /// <summary>
    /// Takes PortNumber before IsManuallyAdded, and the physical layer is always EthernetCopper.
    /// </summary>
    private IOemPort ToModel(IOemPortFactory oemPortFactory, Port source)
    {
      return oemPortFactory.Create(
        source.PortName,
        source.PortName.Type,
        ToModel(source.LldpPortId),
        source.PortNumber,
        source.IsManuallyAdded,
        physicalLayer: PhysicalLayer.EthernetCopper,
        interfaceIndex: source.InterfaceIndex
        );
    }

    /// <summary>
    /// Same argument order as the OEM port factory, with the physical layer always EthernetCopper.
    /// </summary>
    private IUnknownPort ToModel(IUnknownPortFactory unknownPortFactory, Port source)
    {
      return unknownPortFactory.Create(
        source.PortName,
        source.PortName.Type,
        ToModel(source.LldpPortId),
        source.PortNumber,
        source.IsManuallyAdded,
        physicalLayer: PhysicalLayer.EthernetCopper,
        interfaceIndex: source.InterfaceIndex
        );
    }

    /// <summary>
    /// Maps each AST port id type to the factory method of the same name on the common LldpPortId.
    /// A numeric Type outside the enum reaches the default and throws ArgumentException.
    /// </summary>
    private LldpPortId ToModel(AST.LldpPortId lldpPortId)
    {
      switch (lldpPortId.Type)
      {
        case LldpPortIdType.Reserved: return LldpPortId.Reserved(lldpPortId.Value);
        case LldpPortIdType.InterfaceAlias: return LldpPortId.InterfaceAlias(lldpPortId.Value);
        case LldpPortIdType.PortComponent: return LldpPortId.PortComponent(lldpPortId.Value);
        case LldpPortIdType.MacAddress: return LldpPortId.MacAddress(lldpPortId.Value);
        case LldpPortIdType.NetworkAddress: return LldpPortId.NetworkAddress(lldpPortId.Value);
        case LldpPortIdType.InterfaceName: return LldpPortId.InterfaceName(lldpPortId.Value);
        case LldpPortIdType.AgentCircuitId: return LldpPortId.AgentCircuitId(lldpPortId.Value);
        case LldpPortIdType.LocallyAssigned: return LldpPortId.LocallyAssigned(lldpPortId.Value);

        default:
          throw new ArgumentException(string.Format("Unknown LLDP port id type: {0}", lldpPortId.Type), "lldpPortId");
      }
    }

    // Project file encryption key (256 bit); supply the real value.
    private static readonly byte[] s_cryptoKey = new byte[32];

    // Project file encryption initialization vector (128 bit); supply the real value.
    private static readonly byte[] s_cryptoInitializationVector = new byte[16];

    #endregion
  }
}
