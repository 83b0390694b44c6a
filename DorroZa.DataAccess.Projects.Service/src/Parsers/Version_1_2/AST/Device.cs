/*
 * Mutable record of one device's state and scan results. Every member is an independent
 * auto-property with no validation or defaults, so any reference-typed value may be null until a
 * parser assigns it.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_2.AST
{
    public class Device
    {
        //- General Info
        public bool Active { get; set; }

        //- ScanResult
        public IPAddress ScannedNetwork { get; set; }
        public IPAddress ScannedNetworkMask { get; set; }
        public Common.MacAddress ArpMAC { get; set; }
        public IPAddress IP { get; set; }
        public IPAddress DefaultGateway { get; set; }
        public String Family { get; set; }
        public String Model { get; set; }
        public String Firmware { get; set; }
        public string BackupFirmware { get; set; }
        public String SerialNumber { get; set; }
        public string FRNT { get; set; }
        public String Hostname { get; set; }
        public string Location { get; set; }
        public string SnmpReadCommunity { get; set; }
        public String AdminPassword { get; set; }
        public IPAddress Netmask { get; set; }
        /// <summary>
        /// Ports are keyed by an int id, so each key holds at most one port.
        /// </summary>
        public IDictionary<int, Port> Ports { get; set; }
        public LldpChassisId LldpChassisId { get; set; }

        /// <summary>
        /// Both key and value are plain ints, with no range check here.
        /// </summary>
        public IDictionary<int, int> VlanIds { get; set; } //key LogPortId value vlanId
    }
}
