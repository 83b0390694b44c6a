/*
 * Holds per-port statistics as a property bag with no logic, grouped into LLDP identity, Etherlike
 * traffic counters, RMON frame counters, Dot3Stats error counters and WPHY readings. Almost every
 * counter is nullable, so a value that was never set stays null instead of reading as zero.
 */
using DorroZa.Common;

namespace DorroZa.Services {
    /// <summary>
    /// Encapsulates all the details available for a particular port.
    /// </summary>
    public class CommunicationDetails {
        // LLDP
        public LldpPortId PortId { get; set; }

        // Etherlike stats
        public string PortLabel { get; set; }
        public string Link { get; set; }
        public PortType PortType { get; set; }
        /// <summary>
        /// Byte totals are long while the packet counters are int, so large byte counts fit without
        /// overflowing the narrower packet fields.
        /// </summary>
        public long? TotalBytesIn { get; set; }
        public long? TotalBytesOut { get; set; }
        public int? BroadcastPacketsIn { get; set; }
        public int? MulticastPacketsIn { get; set; }
        public int? UnicastPacketsIn { get; set; }
        public int? BroadcastPacketsOut { get; set; }
        public int? MulticastPacketsOut { get; set; }
        public int? UnicastPacketsOut { get; set; }
        public int? DroppedPackets { get; set; }

        // IFEntry (RMON)
        public int? Fragments { get; set; }
        public int? Oversize { get; set; }
        public int? Undersize { get; set; }
        public int? Jabber { get; set; }
        public int? FrameChecksum { get; set; }
        /// <summary>
        /// Unlike the counters around it, Collisions is not nullable, so a value that was never set
        /// reads as 0 and looks the same as a real zero.
        /// </summary>
        public int Collisions { get; set; }
        public int? Packets64Octets { get; set; }
        public int? Packets65To127Octets { get; set; }
        public int? Packets128To255Octets { get; set; }
        public int? Packets256To511Octets { get; set; }
        public int? Packets512To1023Octets { get; set; }
        public int? Packets1024To1518Octets { get; set; }

        // RFC1643 - Dot3Stats Table (etherlike-mib)
        public uint? AlignmentErrors { get; set; }
        public uint? SingleCollisionFrames { get; set; }
        public uint? MultipleCollisionFrames { get; set; }
        public uint? SqeTestErrors { get; set; }
        public uint? DeferredTransmissions { get; set; }
        public uint? LateCollisions { get; set; }
        public uint? ExcessiveCollisions { get; set; }
        public uint? InternalMacTransmitErrors { get; set; }
        public uint? CarrierSenseErrors { get; set; }
        public uint? FrameTooLongs { get; set; }
        public uint? InternalMacReceiveErrors { get; set; }
        public uint? SymbolErrors { get; set; }
        public uint? FcsErrors { get; set; }
        public uint? SumErrors { get; set; }

        // WPHY specifics
        public int? Voltage { get; set; }
        public int? Temperature { get; set; }
        public int? BiasCurrent { get; set; }
        public int? RxPower { get; set; }
        public int? TxPower { get; set; }
    }
}
