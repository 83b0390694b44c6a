/*
 * Describes one LLDP neighbor seen on a local port number: the remote chassis ID, the remote port
 * ID and an unsigned timestamp.
 */
using CsvHelper;
using CsvHelper.Configuration;
using VendorBranding;
using DorroZa.Common;

namespace DorroZa.Services
{
    public class LldpConnectionItem
    {
        public int LocalPortNumber { get; set; }
        public LldpChassisId RemoteChassisId { get; set; }
        public LldpPortId RemotePortId { get; set; }
        public uint Timestamp { get; set; }
    }
}
