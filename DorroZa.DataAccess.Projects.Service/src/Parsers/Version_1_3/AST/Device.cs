/*
 * Mutable holder for one device's parsed data: addresses as IPAddress and MacAddress objects,
 * descriptive and credential strings, ports, LLDP chassis identity and VLAN ids. It contains no
 * logic or checks, so every value, including null, is stored exactly as assigned.
 */
using System.Collections.Generic;
using System.Net;
using DorroZa.Common;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_3.AST
{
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

        /// <summary>
        /// Starts null, as does VlanIds, so a dictionary must be assigned before adding entries.
        /// </summary>
        public IDictionary<int, Port> Ports { get; set; }

        public LldpChassisId LldpChassisId { get; set; }

        public IDictionary<int, int> VlanIds { get; set; }
    }
}
