/*
 * Holds one device's discovery data, addresses, identity strings, SNMP read community, admin
 * password, an integer-keyed Port map and an LLDP chassis id. The class only stores values: no
 * property checks or converts its input, and the Ports dictionary is not created here, so it stays
 * null until assigned.
 */
using System;
using System.Collections.Generic;
using System.Net;
using DorroZa.Common;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_1.AST
{
    public class Device
    {
        /// <summary>
        /// A Boolean defaults to false, so an unset Active reads as inactive.
        /// </summary>
        public Boolean Active { get; set; }

        // Device Discovery
        public IPAddress ScannedNetwork { get; set; }
        public IPAddress ScannedNetworkMask { get; set; }
        public MacAddress ArpMAC { get; set; }

        // Device Details
        public IPAddress IP { get; set; }
        public IPAddress DefaultGateway { get; set; }
        public String Family { get; set; }
        public String Model { get; set; }
        public String Firmware { get; set; }
        public String BackupFirmware { get; set; }
        public String SerialNumber { get; set; }
        public String FRNT { get; set; }
        public String Hostname { get; set; }
        public String Location { get; set; }
        public String SnmpReadCommunity { get; set; }
        public String AdminPassword { get; set; }
        public IPAddress Netmask { get; set; }

        // Device Ports
        public IDictionary<int, Port> Ports { get; set; }

        // Device Active Connections
        public LldpChassisId LldpChassisId { get; set; }
    }
}
