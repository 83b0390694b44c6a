/*
 * Abstract serializable device in the network tree, holding addressing, identity, credentials,
 * ports and VLAN ids; the known and unknown device kinds extend it. Values the serializer cannot
 * handle directly, such as the firmware version, the IP addresses and the ARP MAC, each sit behind
 * an XmlIgnore property plus a string shadow that carries the element name. Every shadow maps null
 * to null in both directions: an unset value is written without its element, and a missing element
 * leaves the value null. Text that fails to parse throws while loading.
 */
using System;
using System.Xml.Serialization;
using DorroZa.Common;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1.AST
{
    [Serializable]
    [XmlInclude(typeof(KnownDeviceNode))]
    [XmlInclude(typeof(UnknownDeviceNode))]
    public abstract class DeviceNode : NetworkNode
    {
        /// <summary>
        /// Written as an attribute, so it sits on the node's own element beside ReferenceId instead
        /// of in a child element.
        /// </summary>
        [XmlAttribute("Id")]
        public Guid Id { get; set; }
        [XmlIgnore]
        public DorroZa.Common.Version FirmwareVersion { get; set; }
        [XmlElement("FirmwareVersion")]
        public String FirmwareVersionAsString { get { return FirmwareVersion == null ? null : FirmwareVersion.ToString(); } set { FirmwareVersion = value == null ? null : DorroZa.Common.Version.Parse(value); } }
        [XmlIgnore]
        public System.Net.IPAddress Netmask { get; set; }
        [XmlElement("Netmask")]
        public String NetmaskAsString { get { return Netmask == null ? null : Netmask.ToString(); } set { Netmask = value == null ? null : System.Net.IPAddress.Parse(value); } }
        public String Family { get; set; }
        public String Model { get; set; }
        public String SerialNumber { get; set; }
        [XmlIgnore]
        public System.Net.IPAddress DefaultGateway { get; set; }
        [XmlElement("DefaultGateway")]
        public String DefaultGatewayAsString { get { return DefaultGateway == null ? null : DefaultGateway.ToString(); } set { DefaultGateway = value == null ? null : System.Net.IPAddress.Parse(value); } }
        [XmlIgnore]
        public System.Net.IPAddress ScannedNetwork { get; set; }
        [XmlElement("ScannedNetwork")]
        public String ScannedNetworkAsString { get { return ScannedNetwork == null ? null : ScannedNetwork.ToString(); } set { ScannedNetwork = value == null ? null : System.Net.IPAddress.Parse(value); } }
        [XmlIgnore]
        public System.Net.IPAddress ScannedNetworkMask { get; set; }
        [XmlElement("ScannedNetworkMask")]
        public String ScannedNetworkMaskAsString { get { return ScannedNetworkMask == null ? null : ScannedNetworkMask.ToString(); } set { ScannedNetworkMask = value == null ? null : System.Net.IPAddress.Parse(value); } }
        public EncryptedString SnmpReadCommunity { get; set; }
        public EncryptedString AdminPassword { get; set; }
        /// <summary>
        /// The XmlInclude list on Port decides which port subclasses can appear in this array; each
        /// entry carries its own ReferenceId.
        /// </summary>
        public Port[] Ports { get; set; }
        public Int32[] VlanIds { get; set; }
        [XmlIgnore]
        public System.Net.IPAddress IPAddress { get; set; }
        [XmlElement("IPAddress")]
        public String IPAddressAsString { get { return IPAddress == null ? null : IPAddress.ToString(); } set { IPAddress = value == null ? null : System.Net.IPAddress.Parse(value); } }
        public String Hostname { get; set; }
        public String Location { get; set; }
        public Boolean IsManuallyAdded { get; set; }
        public LldpChassisId ChassisId { get; set; }
        [XmlIgnore]
        public MacAddress ArpMAC { get; set; }
        /// <summary>
        /// Unlike the other shadows, this one builds its value with the MacAddress constructor
        /// rather than a Parse method.
        /// </summary>
        [XmlElement("ArpMAC")]
        public String ArpMACAsString { get { return ArpMAC == null ? null : ArpMAC.ToString(); } set { ArpMAC = value == null ? null : new MacAddress(value); } }
    }
}
