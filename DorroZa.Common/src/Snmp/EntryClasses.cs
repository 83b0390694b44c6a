/*
 * Maps SNMP tables onto plain row classes. Each class carries the OID of its table entry in
 * SnmpEntry, and each property is tagged either as an index part or as a numbered column. In SNMP
 * table layout a cell's OID is the entry OID, then the column number, then the row's index parts,
 * so SnmpIndexField positions give the order of those trailing parts and SnmpField numbers give
 * the column. Index parts are plain UInt32, and columns use SnmpSharpNet value types such as
 * Counter32, Gauge32 or OctetString. The classes hold data only, with public getters and setters
 * and no conversion logic.
 */
using SnmpSharpNet;
using System;

namespace DorroZa.Common.Snmp
{
    // SwDrvConStatTable.
    [SnmpEntry("1.3.6.1.4.1.16177.1.400.1.6.5.8.1")]
    public class SwDrvConStatTableRow
    {
        /// <summary>
        /// One index part, at position 0. Column numbers jump from 3 to 14, and columns in that gap
        /// have no property here.
        /// </summary>
        [SnmpIndexField(0)]
        public UInt32 Index { get; set; }

        [SnmpField(2)]
        public OctetString WlanName { get; set; }

        [SnmpField(3)]
        public OctetString MacName { get; set; }

        /// <summary>
        /// SigChain0 to SigChain2 take columns 14 to 16 and SigAvgChain0 to SigAvgChain2 take 17 to
        /// 19, with the chain digit matching; all stay raw Integer32 values.
        /// </summary>
        [SnmpField(14)]
        public Integer32 SigChain0 { get; set; }

        [SnmpField(15)]
        public Integer32 SigChain1 { get; set; }

        [SnmpField(16)]
        public Integer32 SigChain2 { get; set; }

        [SnmpField(17)]
        public Integer32 SigAvgChain0 { get; set; }

        [SnmpField(18)]
        public Integer32 SigAvgChain1 { get; set; }

        [SnmpField(19)]
        public Integer32 SigAvgChain2 { get; set; }
    }

    // LldpRemManAddrTable.
    [SnmpEntry("1.0.8802.1.1.2.1.4.2.1")]
    public class LldpRemManAddrTable
    {
        /// <summary>
        /// Nine index parts at positions 0 to 8. Positions 0 to 2 use the same names and order as
        /// LldpRemTableRow's index, so rows of the two tables can be paired on them.
        /// </summary>
        [SnmpIndexField(0)]
        public UInt32 TimeMark { get; set; }

        [SnmpIndexField(1)]
        public UInt32 LocalPortNum { get; set; }

        [SnmpIndexField(2)]
        public UInt32 Index { get; set; }

        [SnmpIndexField(3)]
        public UInt32 AddrSubtype { get; set; }

        /// <summary>
        /// Position 4 sits between AddrSubtype and the address parts, which is why AddrOctet1
        /// starts at position 5.
        /// </summary>
        [SnmpIndexField(4)]
        public UInt32 DumbValueInManAddr { get; set; }

        [SnmpIndexField(5)]
        public UInt32 AddrOctet1 { get; set; }

        [SnmpIndexField(6)]
        public UInt32 AddrOctet2 { get; set; }

        [SnmpIndexField(7)]
        public UInt32 AddrOctet3 { get; set; }

        [SnmpIndexField(8)]
        public UInt32 AddrOctet4 { get; set; }

        /// <summary>
        /// Only columns 3 and 4 are mapped; every other value of this row comes from the index.
        /// </summary>
        [SnmpField(3)]
        public Integer32 IfSubtype { get; set; }

        [SnmpField(4)]
        public Integer32 IfId { get; set; }
    }

    // Dot1dTpFdbTable.
    [SnmpEntry("1.3.6.1.2.1.17.4.3.1")]
    public class Dot1dTpFdbTableRow
    {
        /// <summary>
        /// Six index parts, Mac0 to Mac5, in position order; an index suffix of 0.17.34.51.68.85
        /// gives Mac0 = 0 and Mac5 = 85.
        /// </summary>
        [SnmpIndexField(0)]
        public UInt32 Mac0 { get; set; }

        [SnmpIndexField(1)]
        public UInt32 Mac1 { get; set; }

        [SnmpIndexField(2)]
        public UInt32 Mac2 { get; set; }

        [SnmpIndexField(3)]
        public UInt32 Mac3 { get; set; }

        [SnmpIndexField(4)]
        public UInt32 Mac4 { get; set; }

        [SnmpIndexField(5)]
        public UInt32 Mac5 { get; set; }

        /// <summary>
        /// FdbAddress carries the address as an OctetString column, alongside the six numeric index
        /// parts.
        /// </summary>
        [SnmpField(1)]
        public OctetString FdbAddress { get; set; }

        /// <summary>
        /// FdbPort is an Integer32 while Dot1DBasePortTableRow.Port is a UInt32, so matching them
        /// needs a cast; an FdbPort of 5 matches Port 5.
        /// </summary>
        [SnmpField(2)]
        public Integer32 FdbPort { get; set; }

        [SnmpField(3)]
        public Integer32 Status { get; set; }
    }

    // Dot3StatsTable.
    [SnmpEntry("1.3.6.1.2.1.10.7.2.1")]
    public class Dot3StatsTableRow
    {
        /// <summary>
        /// Single index part; the mapped columns are 3 to 9, 16 and 19, and columns in the gaps
        /// have no property.
        /// </summary>
        [SnmpIndexField(0)]
        public UInt32 Index { get; set; }

        /// <summary>
        /// Counter32 values wrap back to zero after 4294967295, so the difference between two reads
        /// must allow for the wrap: going from 4294967290 to 4 is an increase of 10.
        /// </summary>
        [SnmpField(3)]
        public Counter32 FcsErrors { get; set; }

        [SnmpField(4)]
        public Counter32 SingleCollisionFrames { get; set; }

        [SnmpField(5)]
        public Counter32 MultipleCollisionFrames { get; set; }

        [SnmpField(6)]
        public Counter32 SqeTestErrors { get; set; }

        [SnmpField(7)]
        public Counter32 DeferredTransmissions { get; set; }

        [SnmpField(8)]
        public Counter32 LateCollisions { get; set; }

        [SnmpField(9)]
        public Counter32 ExcessiveCollisions { get; set; }

        [SnmpField(16)]
        public Counter32 InternalMacReceiveErrors { get; set; }

        /// <summary>
        /// DuplexStatus stays a raw Integer32 code; nothing here maps it to names.
        /// </summary>
        [SnmpField(19)]
        public Integer32 DuplexStatus { get; set; }
    }

    // EntPhysicalTable.
    [SnmpEntry("1.3.6.1.2.1.47.1.1.1.1")]
    public class EntPhysicalTableRow
    {
        /// <summary>
        /// Single index part; every column from 2 to 18 has a property, and column 1 has none.
        /// </summary>
        [SnmpIndexField(0)]
        public UInt32 Index { get; set; }

        [SnmpField(2)]
        public OctetString Descr { get; set; }

        /// <summary>
        /// VendorType is an Oid, not text.
        /// </summary>
        [SnmpField(3)]
        public Oid VendorType { get; set; }

        [SnmpField(4)]
        public Integer32 ContainedIn { get; set; }

        [SnmpField(5)]
        public Integer32 Class { get; set; }

        [SnmpField(6)]
        public Integer32 ParentRelPos { get; set; }

        [SnmpField(7)]
        public OctetString Name { get; set; }

        [SnmpField(8)]
        public OctetString HardwareRev { get; set; }

        [SnmpField(9)]
        public OctetString FirmwareRev { get; set; }

        [SnmpField(10)]
        public OctetString SoftwareRev { get; set; }

        [SnmpField(11)]
        public OctetString SerialNum { get; set; }

        [SnmpField(12)]
        public OctetString MfgName { get; set; }

        [SnmpField(13)]
        public OctetString ModelName { get; set; }

        [SnmpField(14)]
        public OctetString Alias { get; set; }

        [SnmpField(15)]
        public OctetString AssetID { get; set; }

        /// <summary>
        /// IsFRU is an Integer32 code, not a bool.
        /// </summary>
        [SnmpField(16)]
        public Integer32 IsFRU { get; set; }

        /// <summary>
        /// MfgDate stays an OctetString with no date decoding, as do the other text columns.
        /// </summary>
        [SnmpField(17)]
        public OctetString MfgDate { get; set; }

        [SnmpField(18)]
        public OctetString Uris { get; set; }
    }

    // EntPhySensorTable.
    [SnmpEntry("1.3.6.1.2.1.99.1.1.1")]
    public class EntPhySensorTableRow
    {
        /// <summary>
        /// Single index part; all columns 1 to 8 are mapped.
        /// </summary>
        [SnmpIndexField(0)]
        public UInt32 Index { get; set; }

        [SnmpField(1)]
        public Integer32 Type { get; set; }

        [SnmpField(2)]
        public Integer32 Scale { get; set; }

        [SnmpField(3)]
        public Integer32 Precision { get; set; }

        /// <summary>
        /// Value is stored raw. Scale and Precision are separate columns and nothing in this class
        /// combines them, so any scaled reading must be worked out by whoever uses the row.
        /// </summary>
        [SnmpField(4)]
        public Integer32 Value { get; set; }

        [SnmpField(5)]
        public Integer32 OperStatus { get; set; }

        [SnmpField(6)]
        public OctetString UnitsDisplay { get; set; }

        /// <summary>
        /// ValueTimeStamp is TimeTicks and ValueUpdateRate is UInteger32, both left unconverted.
        /// </summary>
        [SnmpField(7)]
        public TimeTicks ValueTimeStamp { get; set; }

        [SnmpField(8)]
        public UInteger32 ValueUpdateRate { get; set; }
    }

    // Hdsl2ShdslEndpointCurrTable.
    [SnmpEntry("1.3.6.1.2.1.10.48.1.5.1")]
    public class Hdsl2ShdslEndpointCurrTableRow
    {
        [SnmpIndexField(0)]
        public UInt32 Index { get; set; }

        [SnmpIndexField(1)]
        public UInt32 InvIndex { get; set; }

        [SnmpIndexField(2)]
        public UInt32 Side { get; set; }

        [SnmpIndexField(3)]
        public UInt32 WirePair { get; set; }

        [SnmpField(1)]
        public Integer32 CurrAtn { get; set; }

        [SnmpField(2)]
        public Integer32 CurrSnrMgn { get; set; }

        [SnmpField(3)]
        public OctetString CurrStatus { get; set; }

        /// <summary>
        /// Columns 4 to 8 are Counter32 totals, while the interval columns 10 to 14 and 16 to 20
        /// are Gauge32, so the same measure appears under two SNMP types.
        /// </summary>
        [SnmpField(4)]
        public Counter32 ES { get; set; }

        [SnmpField(5)]
        public Counter32 SES { get; set; }

        [SnmpField(6)]
        public Counter32 CRCanomalies { get; set; }

        [SnmpField(7)]
        public Counter32 LOSWS { get; set; }

        [SnmpField(8)]
        public Counter32 UAS { get; set; }

        /// <summary>
        /// Elapsed-time columns 9 and 15 are UInteger32, and each comes just before its interval's
        /// group of five Gauge32 columns.
        /// </summary>
        [SnmpField(9)]
        public UInteger32 Curr15MinTimeElapsed { get; set; }

        [SnmpField(10)]
        public Gauge32 Curr15MinES { get; set; }

        [SnmpField(11)]
        public Gauge32 Curr15MinSES { get; set; }

        [SnmpField(12)]
        public Gauge32 Curr15MinCRCanomalies { get; set; }

        [SnmpField(13)]
        public Gauge32 Curr15MinLOSWS { get; set; }

        [SnmpField(14)]
        public Gauge32 Curr15MinUAS { get; set; }

        [SnmpField(15)]
        public UInteger32 Curr1DayTimeElapsed { get; set; }

        [SnmpField(16)]
        public Gauge32 Curr1DayES { get; set; }

        [SnmpField(17)]
        public Gauge32 Curr1DaySES { get; set; }

        [SnmpField(18)]
        public Gauge32 Curr1DayCRCanomalies { get; set; }

        [SnmpField(19)]
        public Gauge32 Curr1DayLOSWS { get; set; }

        [SnmpField(20)]
        public Gauge32 Curr1DayUAS { get; set; }

        /// <summary>
        /// The last two columns stay raw Integer32 codes.
        /// </summary>
        [SnmpField(21)]
        public Integer32 CurrTipRingReversal { get; set; }

        [SnmpField(22)]
        public Integer32 CurrActivationState { get; set; }
    }

    // EtherStatsTable.
    [SnmpEntry("1.3.6.1.2.1.16.1.1.1")]
    public class EtherStatsTableRow
    {
        /// <summary>
        /// Single index part; columns 2 to 21 are all mapped, and column 1 has no property.
        /// </summary>
        [SnmpIndexField(0)]
        public UInt32 Index { get; set; }

        /// <summary>
        /// DataSource is an Oid.
        /// </summary>
        [SnmpField(2)]
        public Oid DataSource { get; set; }

        [SnmpField(3)]
        public Counter32 DropEvents { get; set; }

        [SnmpField(4)]
        public Counter32 Octets { get; set; }

        [SnmpField(5)]
        public Counter32 Pkts { get; set; }

        [SnmpField(6)]
        public Counter32 BroadcastPkts { get; set; }

        [SnmpField(7)]
        public Counter32 MulticastPkts { get; set; }

        [SnmpField(8)]
        public Counter32 CRCAlignErrors { get; set; }

        [SnmpField(9)]
        public Counter32 UndersizePkts { get; set; }

        [SnmpField(10)]
        public Counter32 OversizePkts { get; set; }

        [SnmpField(11)]
        public Counter32 Fragments { get; set; }

        [SnmpField(12)]
        public Counter32 Jabbers { get; set; }

        [SnmpField(13)]
        public Counter32 Collisions { get; set; }

        /// <summary>
        /// Columns 14 to 19 are the packet-size buckets named by their octet ranges; each one is a
        /// separate Counter32.
        /// </summary>
        [SnmpField(14)]
        public Counter32 Pkts64Octets { get; set; }

        [SnmpField(15)]
        public Counter32 Pkts65to127Octets { get; set; }

        [SnmpField(16)]
        public Counter32 Pkts128to255Octets { get; set; }

        [SnmpField(17)]
        public Counter32 Pkts256to511Octets { get; set; }

        [SnmpField(18)]
        public Counter32 Pkts512to1023Octets { get; set; }

        [SnmpField(19)]
        public Counter32 Pkts1024to1518Octets { get; set; }

        /// <summary>
        /// Owner and Status close the row as an OctetString and a raw Integer32.
        /// </summary>
        [SnmpField(20)]
        public OctetString Owner { get; set; }

        [SnmpField(21)]
        public Integer32 Status { get; set; }
    }

    // IfMauTable.
    [SnmpEntry("1.3.6.1.2.1.26.2.1.1")]
    public class IfMauTableRow
    {
        /// <summary>
        /// Two index parts, IfIndex at position 0 and then Index at 1, so a suffix of 7.1 gives
        /// IfIndex 7 and Index 1. Columns 1 and 2 have no property.
        /// </summary>
        [SnmpIndexField(0)]
        public UInt32 IfIndex { get; set; }

        [SnmpIndexField(1)]
        public UInt32 Index { get; set; }

        [SnmpField(3)]
        public Oid Type { get; set; }

        [SnmpField(4)]
        public Integer32 Status { get; set; }

        [SnmpField(5)]
        public Integer32 MediaAvailable { get; set; }

        [SnmpField(6)]
        public Counter32 MediaAvailableStateExits { get; set; }

        [SnmpField(7)]
        public Integer32 JabberState { get; set; }

        [SnmpField(8)]
        public Counter32 JabberingStateEnters { get; set; }

        [SnmpField(9)]
        public Counter32 FalseCarriers { get; set; }

        /// <summary>
        /// TypeList (Integer32) and TypeListBits (OctetString) are separate columns, and neither is
        /// converted into the other here.
        /// </summary>
        [SnmpField(10)]
        public Integer32 TypeList { get; set; }

        [SnmpField(11)]
        public Oid DefaultType { get; set; }

        [SnmpField(12)]
        public Integer32 AutoNegSupported { get; set; }

        [SnmpField(13)]
        public OctetString TypeListBits { get; set; }

        /// <summary>
        /// FalseCarriers is a Counter32 in column 9 and HCFalseCarriers a Counter64 in column 14;
        /// the 64-bit one wraps only after 2^64 counts.
        /// </summary>
        [SnmpField(14)]
        public Counter64 HCFalseCarriers { get; set; }
    }

    // IfXTable.
    [SnmpEntry("1.3.6.1.2.1.31.1.1.1")]
    public class IfXTableRow
    {
        /// <summary>
        /// Single index part; unlike IfTableRow, column 1 is mapped here, to Name.
        /// </summary>
        [SnmpIndexField(0)]
        public UInt32 Index { get; set; }

        [SnmpField(1)]
        public OctetString Name { get; set; }

        [SnmpField(2)]
        public Counter32 InMulticastPkts { get; set; }

        [SnmpField(3)]
        public Counter32 InBroadcastPkts { get; set; }

        [SnmpField(4)]
        public Counter32 OutMulticastPkts { get; set; }

        [SnmpField(5)]
        public Counter32 OutBroadcastPkts { get; set; }

        /// <summary>
        /// Columns 6 to 13 are Counter64, while 2 to 5 are Counter32. A 32-bit octet counter such
        /// as IfTableRow.InOctets wraps after 4294967296 octets, which is about 4.3 s at 1e9 octets
        /// per second.
        /// </summary>
        [SnmpField(6)]
        public Counter64 HCInOctets { get; set; }

        [SnmpField(7)]
        public Counter64 HCInUcastPkts { get; set; }

        [SnmpField(8)]
        public Counter64 HCInMulticastPkts { get; set; }

        [SnmpField(9)]
        public Counter64 HCInBroadcastPkts { get; set; }

        [SnmpField(10)]
        public Counter64 HCOutOctets { get; set; }

        [SnmpField(11)]
        public Counter64 HCOutUcastPkts { get; set; }

        [SnmpField(12)]
        public Counter64 HCOutMulticastPkts { get; set; }

        [SnmpField(13)]
        public Counter64 HCOutBroadcastPkts { get; set; }

        [SnmpField(14)]
        public Integer32 LinkUpDownTrapEnable { get; set; }

        /// <summary>
        /// HighSpeed is a Gauge32, kept raw with no conversion.
        /// </summary>
        [SnmpField(15)]
        public Gauge32 HighSpeed { get; set; }

        [SnmpField(16)]
        public Integer32 PromiscuousMode { get; set; }

        [SnmpField(17)]
        public Integer32 ConnectorPresent { get; set; }

        [SnmpField(18)]
        public OctetString Alias { get; set; }

        [SnmpField(19)]
        public TimeTicks CounterDiscontinuityTime { get; set; }
    }

    // IfTable.
    [SnmpEntry("1.3.6.1.2.1.2.2.1")]
    public class IfTableRow
    {
        /// <summary>
        /// Single index part; columns 2 to 22 are mapped, and column 1 has no property.
        /// </summary>
        [SnmpIndexField(0)]
        public UInt32 Index { get; set; }

        [SnmpField(2)]
        public OctetString Descr { get; set; }

        [SnmpField(3)]
        public Integer32 Type { get; set; }

        [SnmpField(4)]
        public Integer32 Mtu { get; set; }

        /// <summary>
        /// Speed is a Gauge32 and PhysAddress an OctetString; both stay raw.
        /// </summary>
        [SnmpField(5)]
        public Gauge32 Speed { get; set; }

        [SnmpField(6)]
        public OctetString PhysAddress { get; set; }

        [SnmpField(7)]
        public Integer32 AdminStatus { get; set; }

        [SnmpField(8)]
        public Integer32 OperStatus { get; set; }

        [SnmpField(9)]
        public TimeTicks LastChange { get; set; }

        /// <summary>
        /// All traffic and error counts in this row are Counter32 and wrap at 4294967296;
        /// IfXTableRow holds Counter64 forms of the octet and packet counts.
        /// </summary>
        [SnmpField(10)]
        public Counter32 InOctets { get; set; }

        [SnmpField(11)]
        public Counter32 InUcastPkts { get; set; }

        [SnmpField(12)]
        public Counter32 InNUcastPkts { get; set; }

        [SnmpField(13)]
        public Counter32 InDiscards { get; set; }

        [SnmpField(14)]
        public Counter32 InErrors { get; set; }

        [SnmpField(15)]
        public Counter32 InUnknownProtos { get; set; }

        [SnmpField(16)]
        public Counter32 OutOctets { get; set; }

        [SnmpField(17)]
        public Counter32 OutUcastPkts { get; set; }

        [SnmpField(18)]
        public Counter32 OutNUcastPkts { get; set; }

        [SnmpField(19)]
        public Counter32 OutDiscards { get; set; }

        [SnmpField(20)]
        public Counter32 OutErrors { get; set; }

        [SnmpField(21)]
        public Gauge32 OutQLen { get; set; }

        /// <summary>
        /// Specific is an Oid.
        /// </summary>
        [SnmpField(22)]
        public Oid Specific { get; set; }
    }

    // Dot1dBasePortTable.
    [SnmpEntry("1.3.6.1.2.1.17.1.4.1")]
    public class Dot1DBasePortTableRow
    {
        /// <summary>
        /// Port is the bridge port number that appears as FdbPort in the forwarding table.
        /// </summary>
        [SnmpIndexField(0)]
        public UInt32 Port { get; set; }

        /// <summary>
        /// IfIndex is an Integer32, so comparing it with a UInt32 index such as IfTableRow.Index
        /// needs a cast; a value of 3 matches Index 3.
        /// </summary>
        [SnmpField(2)]
        public Integer32 IfIndex { get; set; }

        [SnmpField(3)]
        public Oid Circuit { get; set; }

        [SnmpField(4)]
        public Counter32 DelayExceededDiscards { get; set; }

        [SnmpField(5)]
        public Counter32 MtuExceededDiscards { get; set; }
    }

    // LldpLocPortTable.
    [SnmpEntry("1.0.8802.1.1.2.1.3.7.1")]
    public class LldpLocPortTableRow
    {
        /// <summary>
        /// Single index part, Num; columns 2 to 4 are mapped.
        /// </summary>
        [SnmpIndexField(0)]
        public UInt32 Num { get; set; }

        /// <summary>
        /// IdSubType stays a raw Integer32 and Id a raw OctetString; nothing here decodes one using
        /// the other.
        /// </summary>
        [SnmpField(2)]
        public Integer32 IdSubType { get; set; }

        [SnmpField(3)]
        public OctetString Id { get; set; }

        [SnmpField(4)]
        public OctetString Desc { get; set; }
    }

    // LldpRemTable.
    [SnmpEntry("1.0.8802.1.1.2.1.4.1.1")]
    public class LldpRemTableRow
    {
        /// <summary>
        /// Three index parts, TimeMark, LocalPortNum and Index at positions 0 to 2; a suffix of
        /// 0.4.1 gives 0, 4 and 1. Column mapping starts at 4.
        /// </summary>
        [SnmpIndexField(0)]
        public UInt32 TimeMark { get; set; }

        [SnmpIndexField(1)]
        public UInt32 LocalPortNum { get; set; }

        [SnmpIndexField(2)]
        public UInt32 Index { get; set; }

        /// <summary>
        /// ChassisId and PortId each follow their subtype column and stay raw OctetStrings, as do
        /// the name and description columns.
        /// </summary>
        [SnmpField(4)]
        public Integer32 ChassisIdSubtype { get; set; }

        [SnmpField(5)]
        public OctetString ChassisId { get; set; }

        [SnmpField(6)]
        public Integer32 PortIdSubtype { get; set; }

        [SnmpField(7)]
        public OctetString PortId { get; set; }

        [SnmpField(8)]
        public OctetString PortDesc { get; set; }

        [SnmpField(9)]
        public OctetString SysName { get; set; }

        [SnmpField(10)]
        public OctetString SysDesc { get; set; }

        /// <summary>
        /// Capability columns 11 and 12 are OctetStrings kept as raw bytes, not parsed into flags.
        /// </summary>
        [SnmpField(11)]
        public OctetString SysCapSupported { get; set; }

        [SnmpField(12)]
        public OctetString SysCapEnabled { get; set; }
    }

    // SfpDdmPortTable
    [SnmpEntry("1.3.6.1.4.1.16177.2.1.2.2.1.1")]
    public class SfpDdmPortTableRow
    {
        /// <summary>
        /// Single index part; columns 2 to 7 are mapped.
        /// </summary>
        [SnmpIndexField(0)]
        public UInt32 Index { get; set; }

        [SnmpField(2)]
        public OctetString Name { get; set; }

        /// <summary>
        /// Voltage, Temperature, BiasCurrent, TxPower and RxPower are raw Integer32 values; this
        /// class applies no scaling or units.
        /// </summary>
        [SnmpField(3)]
        public Integer32 Voltage { get; set; }

        [SnmpField(4)]
        public Integer32 Temperature { get; set; }

        [SnmpField(5)]
        public Integer32 BiasCurrent { get; set; }

        [SnmpField(6)]
        public Integer32 TxPower { get; set; }

        [SnmpField(7)]
        public Integer32 RxPower { get; set; }
    }
}
