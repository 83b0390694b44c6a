/*
 * Plain mutable classes form a tree with no behaviour: a Project holds settings, connections, and
 * devices and layouts keyed by integer, and each Device holds integer-keyed ports, an LLDP chassis
 * id, an integer-to-integer map and a baseline. No property has an initializer, so every
 * collection and reference starts as null and every int as zero until a caller assigns it.
 */
using System.Collections.Generic;
using System.Net;
using DorroZa.Common;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_5.AST
{
    /// <summary>
    /// Connection pairs two port ids with a state flag, but nothing here checks that either id
    /// matches any Ports key or port number.
    /// </summary>
    public class Connection
    {
        public int Port1Id { get; set; }
        public int Port2Id { get; set; }

        public bool Up { get; set; }
    }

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
        /// The dictionary key is separate from each Port's PortNumber and InterfaceIndex, and no
        /// code here keeps them equal.
        /// </summary>
        public IDictionary<int, Port> Ports { get; set; }

        public LldpChassisId LldpChassisId { get; set; }
        public IDictionary<int, int> VlanIds { get; set; }

        public DeviceBaseline Baseline { get; set; }
    }

    public class DeviceBaseline
    {
        public string BackupBaseline { get; set; }
    }

    public class Layout
    {
        public int X { get; set; }
        public int Y { get; set; }
    }

    public class LldpChassisId
    {
        public LldpChassisIdType Type { get; set; }
        public string Value { get; set; }
    }

    public class LldpPortId
    {
        public LldpPortIdType Type { get; set; }
        public string Value { get; set; }
    }

    public class Port
    {
        public LldpPortId LldpPortId { get; set; }

        public TypedSinglePortName PortName { get; set; }
        public string Speed { get; set; }
        public string Duplex { get; set; }
        public int PortNumber { get; set; }
        public int InterfaceIndex { get; set; }
        public bool IsManuallyAdded { get; set; }
    }

    public class Project
    {
        /// <summary>
        /// Settings is a list, so repeated Names are allowed and kept in insertion order.
        /// </summary>
        public IList<Setting> Settings { get; set; }
        /// <summary>
        /// Devices and Layouts are independent dictionaries, so a device key need not have a
        /// matching layout.
        /// </summary>
        public IDictionary<int, Device> Devices { get; set; }
        public IList<Connection> Connections { get; set; }
        public IDictionary<int, Layout> Layouts { get; set; }
    }

    public class Setting
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
