/*
 * Holds what is known about one device: an active flag, scanned network and mask, ARP MAC,
 * addressing, identity and firmware strings, credentials, its ports keyed by integer, an LLDP
 * chassis ID, a VLAN map and a baseline. Project stores devices in a dictionary keyed by integer.
 */
namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_6.AST
{
    using System.Collections.Generic;
    using System.Net;
    using Common;

    public class Device
    {
        public bool Active { get; set; }
        public IPAddress ScannedNetwork { get; set; }
        public IPAddress ScannedNetworkMask { get; set; }
        public MacAddress ArpMAC { get; set; }
        public IPAddress IP { get; set; }
        public IPAddress DefaultGateway { get; set; }
        public string Family { get; set; }
        public string Model { get; set; }
        public string Firmware { get; set; }
        public string BackupFirmware { get; set; }
        public string SerialNumber { get; set; }
        public string FRNT { get; set; }
        public string Hostname { get; set; }
        public string Location { get; set; }
        public string SnmpReadCommunity { get; set; }
        public string AdminPassword { get; set; }
        public IPAddress Netmask { get; set; }
        public IDictionary<int, Port> Ports { get; set; }
        public LldpChassisId LldpChassisId { get; set; }
        /// <summary>
        /// Because the map is keyed by VLAN ID, each VLAN maps to at most one port interface ID.
        /// </summary>
        public IDictionary<int /* VLAN ID */, int /* port interface ID */> VlanIds { get; set; }
        public DeviceBaseline Baseline { get; set; }
    }
}
