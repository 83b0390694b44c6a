/*
 * Mutable data holder for one device in the project tree, with no logic of its own. Addresses use
 * the System.Net IPAddress type and the common MacAddress type. Identity, firmware and credential
 * fields are kept as raw strings. No property has a default, so any of them may be null unless the
 * code that fills it sets a value.
 */
using System.Collections.Generic;
using System.Net;
using DorroZa.Common;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_4.AST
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
        /// Ports are keyed by int, and nothing here checks that a key matches anything inside its
        /// Port.
        /// </summary>
        public IDictionary<int, Port> Ports { get; set; }
        public LldpChassisId LldpChassisId { get; set; }
        public IDictionary<int, int> VlanIds { get; set; }
        public DeviceBaseline Baseline { get; set; }
    }
}
