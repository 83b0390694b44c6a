using System;
using System.Net;
using System.Xml.Serialization;
using DorroZa.Common;
using Version = DorroZa.Common.Version;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.PhysicalNetwork
{
    /// <summary>
    /// Common device data; each IP and version property round-trips through a string twin because
    /// XmlSerializer cannot handle those types directly.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "PhysicalNetwork")]
    [XmlInclude(typeof(KnownDeviceNode))]
    [XmlInclude(typeof(UnknownDeviceNode))]
    public abstract class DeviceNode : NetworkNode
    {
        [XmlAttribute("Id")]
        public Guid Id { get; set; }

        [XmlIgnore]
        public Version FirmwareVersion { get; set; }

        // ReSharper disable once UnusedMember.Local
        // This is used by XmlSerializer, which uses runtime reflection.
        [XmlElement("FirmwareVersion")]
        public string FirmwareVersionAsString
        {
            // Null stays null, so the element is left out when writing and skipped when reading.
            get => FirmwareVersion?.ToString();
            // A non-null but malformed string throws during deserialization.
            set => FirmwareVersion = value == null ? null : Version.Parse(value);
        }

        [XmlIgnore]
        public IPAddress Netmask { get; set; }

        // ReSharper disable once UnusedMember.Local
        // This is used by XmlSerializer, which uses runtime reflection.
        [XmlElement("Netmask")]
        public string NetmaskAsString
        {
            get => Netmask?.ToString();
            set => Netmask = value == null ? null : IPAddress.Parse(value);
        }

        public string Family { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }

        [XmlIgnore]
        public IPAddress DefaultGateway { get; set; }

        // ReSharper disable once UnusedMember.Local
        // This is used by XmlSerializer, which uses runtime reflection.
        [XmlElement("DefaultGateway")]
        public string DefaultGatewayAsString
        {
            get => DefaultGateway?.ToString();
            set => DefaultGateway = value == null ? null : IPAddress.Parse(value);
        }

        [XmlIgnore]
        public IPAddress ScannedNetwork { get; set; }

        // ReSharper disable once UnusedMember.Local
        // This is used by XmlSerializer, which uses runtime reflection.
        [XmlElement("ScannedNetwork")]
        public string ScannedNetworkAsString
        {
            get => ScannedNetwork?.ToString();
            set => ScannedNetwork = value == null ? null : IPAddress.Parse(value);
        }

        [XmlIgnore]
        public IPAddress ScannedNetworkMask { get; set; }

        // ReSharper disable once UnusedMember.Local
        // This is used by XmlSerializer, which uses runtime reflection.
        [XmlElement("ScannedNetworkMask")]
        public string ScannedNetworkMaskAsString
        {
            get => ScannedNetworkMask?.ToString();
            set => ScannedNetworkMask = value == null ? null : IPAddress.Parse(value);
        }

        /// <summary>
        /// Per-device credentials kept apart from the project-wide defaults.
        /// </summary>
        public EncryptedString SnmpReadCommunity { get; set; }
        public EncryptedString AdminPassword { get; set; }
        /// <summary>
        /// Ports carry their own ReferenceIds, which PortConnection and DorroZaConnection refer
        /// to.
        /// </summary>
        public Port[] Ports { get; set; }
        public int[] VlanIds { get; set; }

        [XmlIgnore]
        public IPAddress IPAddress { get; set; }

        // ReSharper disable once UnusedMember.Local
        // This is used by XmlSerializer, which uses runtime reflection.
        [XmlElement("IPAddress")]
        public string IPAddressAsString
        {
            get => IPAddress?.ToString();
            // Inside this setter IPAddress names the System.Net type, not the property, so this is
            // the static parser.
            set => IPAddress = value == null ? null : IPAddress.Parse(value);
        }

        public string Hostname { get; set; }
        public string Location { get; set; }
        public bool IsManuallyAdded { get; set; }
        public LldpChassisId ChassisId { get; set; }

        [XmlIgnore]
        public MacAddress ArpMAC { get; set; }

        // ReSharper disable once UnusedMember.Local
        // This is used by XmlSerializer, which uses runtime reflection.
        [XmlElement("ArpMAC")]
        public string ArpMACAsString
        {
            get => ArpMAC?.ToString();
            // MacAddress parses the text form written by its ToString.
            set => ArpMAC = value == null ? null : new MacAddress(value);
        }
    }
}
