/*
 * These classes are the object tree that XmlSerializer reads and writes for a version 2.0 project
 * document: a Project holds a Network of nodes and connections, plus ProjectSettings. Values that
 * are not written here as plain text (TimeSpan, DateTime, IPAddress, Version, MacAddress,
 * CidrAddress) are marked XmlIgnore and paired with a string property that takes over the XML
 * name. On read, the serializer sets the string, whose setter parses it into the typed property;
 * on write, the getter formats the typed value. Abstract bases list their subclasses with
 * XmlInclude, so the serializer can tell from the stored type which concrete class to build.
 */
using System;
using System.Globalization;
using System.Net;
using System.Xml.Serialization;
using DorroZa.Common;
using Version = DorroZa.Common.Version;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_0.AST
{
    [Serializable]
    public class Project
    {
        /// <summary>
        /// Holds every node and link of the diagram; Settings holds project-wide defaults.
        /// </summary>
        public Network Network { get; set; }

        public ProjectSettings Settings { get; set; }
    }

    [Serializable]
    public class ProjectSettings
    {
        public EncryptedString SnmpReadCommunity { get; set; }

        public EncryptedString AdminPassword { get; set; }

        public bool AutoUpdateSNMP { get; set; }

        public FirmwareUpgradeSettings FirmwareUpgradeSettings { get; set; }

        public AutomaticBackupSchedule BackupSchedule { get; set; }

        public bool ShowHostnameAndLocation { get; set; }

        /// <summary>
        /// Stored as a bare integer; this code attaches no unit or range to it.
        /// </summary>
        public int SnmpAutoRefreshInterval { get; set; }

        public AlarmMonitoringSettings AlarmMonitoring { get; set; }

        public bool AutoDiscoverUnits { get; set; }
    }

    [Serializable]
    public class AlarmMonitoringSettings
    {
        public bool Enabled { get; set; }

        public bool ShouldCombineLinkAndFrntDownAlarms { get; set; }

        /// <summary>
        /// The serializer skips this; CacheExpirationTimeAsString below stands in for it under the
        /// same element name.
        /// </summary>
        [XmlIgnore]
        public TimeSpan CacheExpirationTime { get; set; }

        [XmlElement("CacheExpirationTime")]
        public string CacheExpirationTimeAsString
        {
            // "G" with the invariant culture writes the long general form, so 90 minutes becomes
            // "0:01:30:00.0000000", and TimeSpan.Parse reads that back. Unlike the node properties
            // there is no null check, so an empty or malformed element makes Parse throw and fails
            // the load. If the element is absent the setter never runs and the value stays
            // TimeSpan.Zero.
            get => CacheExpirationTime.ToString("G", CultureInfo.InvariantCulture);
            set => CacheExpirationTime = TimeSpan.Parse(value, CultureInfo.InvariantCulture);
        }

        public EventLoggingSettings EventLogging { get; set; }
    }

    [Serializable]
    public class EventLoggingSettings
    {
        public bool Enabled { get; set; }

        public int LinesPerCsvFile { get; set; }

        public string ExportDirectoryPath { get; set; }
    }

    [Serializable]
    public class FirmwareUpgradeSettings
    {
        public int RetryCount { get; set; }

        [XmlIgnore]
        public TimeSpan NetworkStabilizationTime { get; set; }

        [XmlElement("NetworkStabilizationTime")]
        public string NetworkStabilizationTimeAsString
        {
            // Same string round trip as CacheExpirationTimeAsString, so a malformed element fails
            // the load here too.
            get => NetworkStabilizationTime.ToString("G", CultureInfo.InvariantCulture);
            set => NetworkStabilizationTime = TimeSpan.Parse(value, CultureInfo.InvariantCulture);
        }
    }

    [Serializable]
    public class AutomaticBackupSchedule
    {
        [XmlIgnore]
        public DateTime StartTime { get; set; }

        [XmlElement("StartTime")]
        public string StartTimeAsString
        {
            // The invariant "G" pattern is month/day/year then 24-hour time with seconds, so
            // fractions of a second are lost and the DateTimeKind is not stored. DateTime.Parse
            // gives back an Unspecified kind whatever the kind of the saved value.
            get => StartTime.ToString("G", CultureInfo.InvariantCulture);
            set => StartTime = DateTime.Parse(value, CultureInfo.InvariantCulture);
        }

        [XmlIgnore]
        public TimeSpan Periodicity { get; set; }

        [XmlElement("Periodicity")]
        public string PeriodicityAsString
        {
            // Written in the same TimeSpan "G" form as the other interval properties in this file.
            get => Periodicity.ToString("G", CultureInfo.InvariantCulture);
            set => Periodicity = TimeSpan.Parse(value, CultureInfo.InvariantCulture);
        }

        public bool Enabled { get; set; }
    }

    [Serializable]
    public class Network
    {
        public NetworkNode[] Nodes { get; set; }

        public Connection[] Connections { get; set; }
    }

    /// <summary>
    /// Connection is abstract, so each stored connection must name DorroZaConnection or
    /// AggregatePortConnection as its type; any other subclass is unknown to the serializer.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(DorroZaConnection))]
    [XmlInclude(typeof(AggregatePortConnection))]
    public abstract class Connection
    {
        /// <summary>
        /// Source and Target are written as attributes of the connection element, not as child
        /// elements.
        /// </summary>
        [XmlAttribute]
        public int Source { get; set; }

        [XmlAttribute]
        public int Target { get; set; }
    }

    /// <summary>
    /// PortConnection does not derive from Connection; it appears only inside
    /// AggregatePortConnection.PortConnections, one entry per port pair with its own Up state.
    /// </summary>
    [Serializable]
    public class PortConnection
    {
        [XmlAttribute]
        public bool Up { get; set; }

        [XmlAttribute]
        public int SourcePort { get; set; }

        [XmlAttribute]
        public int TargetPort { get; set; }

        [XmlAttribute]
        public PhysicalLayer PhysicalLayer { get; set; }
    }

    [Serializable]
    public class DorroZaConnection : Connection
    {
        [XmlAttribute]
        public int DevicePort { get; set; }

        [XmlAttribute]
        public PhysicalLayer PhysicalLayer { get; set; }
    }

    [Serializable]
    public class AggregatePortConnection : Connection
    {
        /// <summary>
        /// Each entry carries its own ports and physical layer, whereas DorroZaConnection has a
        /// single DevicePort and PhysicalLayer.
        /// </summary>
        public PortConnection[] PortConnections { get; set; }
    }

    [Serializable]
    public class DeviceBaseline
    {
        [XmlAttribute]
        public string BackupBaseline { get; set; }
    }

    /// <summary>
    /// Only the two subclasses named here are registered; VendorDeviceNode and OemDeviceNode are
    /// registered one level down, on KnownDeviceNode.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(KnownDeviceNode))]
    [XmlInclude(typeof(UnknownDeviceNode))]
    public abstract class DeviceNode : NetworkNode
    {
        [XmlIgnore]
        public Version FirmwareVersion { get; set; }

        [XmlElement("FirmwareVersion")]
        public string FirmwareVersionAsString
        {
            // A null value makes the serializer leave the element out, and a missing element
            // leaves the property null, so an absent firmware version survives a round trip.
            get => FirmwareVersion?.ToString();
            // Version here is the DorroZa.Common type from the alias, not System.Version.
            set => FirmwareVersion = value != null ? Version.Parse(value) : null;
        }

        [XmlIgnore]
        public IPAddress Netmask { get; set; }

        [XmlElement("Netmask")]
        public string NetmaskAsString
        {
            get => Netmask?.ToString();
            // IPAddress.Parse throws on text that is not an IPv4 or IPv6 address, so a bad entry
            // fails the whole document load, not just this node.
            set => Netmask = value != null ? IPAddress.Parse(value) : null;
        }

        public string Family { get; set; }

        public string Model { get; set; }

        public string SerialNumber { get; set; }

        [XmlIgnore]
        public IPAddress DefaultGateway { get; set; }

        [XmlElement("DefaultGateway")]
        public string DefaultGatewayAsString
        {
            get => DefaultGateway?.ToString();
            set => DefaultGateway = value != null ? IPAddress.Parse(value) : null;
        }

        [XmlIgnore]
        public IPAddress ScannedNetwork { get; set; }

        [XmlElement("ScannedNetwork")]
        public string ScannedNetworkAsString
        {
            get => ScannedNetwork?.ToString();
            set => ScannedNetwork = value != null ? IPAddress.Parse(value) : null;
        }

        [XmlIgnore]
        public IPAddress ScannedNetworkMask { get; set; }

        [XmlElement("ScannedNetworkMask")]
        public string ScannedNetworkMaskAsString
        {
            get => ScannedNetworkMask?.ToString();
            set => ScannedNetworkMask = value != null ? IPAddress.Parse(value) : null;
        }

        /// <summary>
        /// These per-device values sit beside the project-wide ones in ProjectSettings; this code
        /// has no rule about which of the two is used.
        /// </summary>
        public EncryptedString SnmpReadCommunity { get; set; }

        public EncryptedString AdminPassword { get; set; }

        public Port[] Ports { get; set; }

        public int[] VlanIds { get; set; }

        [XmlIgnore]
        public IPAddress IPAddress { get; set; }

        [XmlElement("IPAddress")]
        public string IPAddressAsString
        {
            get => IPAddress?.ToString();
            set => IPAddress = value != null ? IPAddress.Parse(value) : null;
        }

        public string Hostname { get; set; }

        public string Location { get; set; }

        public bool IsManuallyAdded { get; set; }

        public LldpChassisId ChassisId { get; set; }

        [XmlIgnore]
        public MacAddress ArpMAC { get; set; }

        [XmlElement("ArpMAC")]
        public string ArpMACAsString
        {
            get => ArpMAC?.ToString();
            // A MAC is stored as text and rebuilt with the MacAddress string constructor, so the
            // stored text must be in a form that constructor accepts.
            set => ArpMAC = value != null ? new MacAddress(value) : null;
        }
    }

    [Serializable]
    [XmlInclude(typeof(VendorDeviceNode))]
    [XmlInclude(typeof(OemDeviceNode))]
    public class KnownDeviceNode : DeviceNode
    {
        /// <summary>
        /// Only known devices carry a baseline; UnknownDeviceNode adds nothing to DeviceNode.
        /// </summary>
        public DeviceBaseline Baseline { get; set; }
    }

    [Serializable]
    public class UnknownDeviceNode : DeviceNode
    {
    }

    [Serializable]
    public class VendorDeviceNode : KnownDeviceNode
    {
        [XmlIgnore]
        public Version FirmwareBackupVersion { get; set; }

        [XmlElement("FirmwareBackupVersion")]
        public string FirmwareBackupVersionAsString
        {
            get => FirmwareBackupVersion?.ToString();
            // Uses the same null-tolerant Version parsing as FirmwareVersionAsString.
            set => FirmwareBackupVersion = value != null ? Version.Parse(value) : null;
        }

        /// <summary>
        /// Nullable, so a node can record that no FRNT mode is known, not just a default enum
        /// value.
        /// </summary>
        public FrntMode? FRNTMode { get; set; }
    }

    [Serializable]
    public class OemDeviceNode : KnownDeviceNode
    {
    }

    /// <summary>
    /// Registering the abstract DeviceNode here lets the serializer follow its own XmlInclude list
    /// down to the concrete device classes.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(DorroZaNode))]
    [XmlInclude(typeof(DeviceNode))]
    public abstract class NetworkNode
    {
        /// <summary>
        /// Written as an attribute; Port has its own ReferenceId attribute in the same form.
        /// </summary>
        [XmlAttribute]
        public int ReferenceId { get; set; }

        /// <summary>
        /// Layout coordinates of the node in the diagram, written as X and Y attributes of the
        /// Position element.
        /// </summary>
        public Point Position { get; set; }
    }

    [Serializable]
    public class Point
    {
        [XmlAttribute]
        public double X { get; set; }

        [XmlAttribute]
        public double Y { get; set; }
    }

    [Serializable]
    public class DorroZaNode : NetworkNode
    {
    }

    /// <summary>
    /// Each Port element must name one of these three subclasses as its type, since Port itself
    /// cannot be created.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(OemPort))]
    [XmlInclude(typeof(VendorPort))]
    [XmlInclude(typeof(UnknownPort))]
    public abstract class Port
    {
        [XmlAttribute]
        public int ReferenceId { get; set; }

        /// <summary>
        /// Holds the LLDP port id as text plus its subtype; ChassisId on DeviceNode uses the same
        /// Value and Type pair.
        /// </summary>
        public LldpPortId PortId { get; set; }

        public PortType Type { get; set; }

        public string Name { get; set; }

        public bool IsManuallyAdded { get; set; }

        public PhysicalLayer PhysicalLayer { get; set; }

        public int PortNumber { get; set; }

        public int InterfaceIndex { get; set; }
    }

    [Serializable]
    public class UnknownPort : Port
    {
    }

    [Serializable]
    public class VendorPort : Port
    {
    }

    [Serializable]
    public class OemPort : Port
    {
    }

    [Serializable]
    public class LldpChassisId
    {
        [XmlAttribute]
        public string Value { get; set; }

        [XmlAttribute]
        public LldpChassisIdType Type { get; set; }
    }

    [Serializable]
    public class LldpPortId
    {
        [XmlAttribute]
        public string Value { get; set; }

        [XmlAttribute]
        public LldpPortIdType Type { get; set; }
    }

    [Serializable]
    public class NetworkAdapter
    {
        [XmlIgnore]
        public CidrAddress CidrAddress { get; set; }

        /// <summary>
        /// Written as an attribute, not an element; when CidrAddress is null the getter returns
        /// null and the attribute is left out on write, and reading it back leaves CidrAddress
        /// null.
        /// </summary>
        [XmlAttribute("CidrAddress")]
        public string CidrAddressAsString
        {
            get => CidrAddress?.ToString();
            set => CidrAddress = value != null ? new CidrAddress(value) : null;
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Description { get; set; }
    }
}
