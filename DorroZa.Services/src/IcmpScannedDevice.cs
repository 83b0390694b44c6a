/*
 * Records one device found by a scan: its IP, the MAC from ARP, and the scanned network and mask.
 */
using System.Net;
using DorroZa.Common;

namespace DorroZa.Services
{
    public class IcmpScannedDevice
    {
        public IPAddress IP { get; set; }
        public MacAddress ArpMAC { get; set; }
        public IPAddress ScannedNetwork { get; set; }
        public IPAddress ScannedNetworkMask { get; set; }
    }
}
