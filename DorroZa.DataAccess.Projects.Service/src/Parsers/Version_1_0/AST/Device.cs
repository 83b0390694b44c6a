/*
 * A version 1.0 syntax node for one device. It holds the device's scanned network, its addressing,
 * its identification strings, and its ports keyed by integer.
 */
namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_0.AST
{
    using System.Collections.Generic;
    using System.Net;

    public class Device
    {
        public bool Active { get; set; }
        public IPAddress ScannedNetwork { get; set; }
        public IPAddress ScannedNetworkMask { get; set; }
        public Common.MacAddress BaseMAC { get; set; }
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
        public IPAddress Netmask { get; set; }
        /// <summary>
        /// Connection refers to ports only by integer id, so these keys have to match the Port1Id
        /// and Port2Id values.
        /// </summary>
        public IDictionary<int, Port> Ports { get; set; }
    }
}
