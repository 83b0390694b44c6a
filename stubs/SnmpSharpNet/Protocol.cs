// Stand-in for the SnmpSharpNet library (not served by NuGet): SNMP v1/v2c messages in BER,
// the PDU, trap packet decoding and a UDP request/response target with timeout and retries.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace SnmpSharpNet
{
    public enum PduType : byte
    {
        Get = 0xA0,
        GetNext = 0xA1,
        Response = 0xA2,
        Set = 0xA3,
        Trap = 0xA4,
        GetBulk = 0xA5,
        Inform = 0xA6,
        V2Trap = 0xA7,
        Report = 0xA8
    }

    public class Pdu
    {
        private static readonly Oid s_sysUpTime = new Oid("1.3.6.1.2.1.1.3.0");
        private static readonly Oid s_snmpTrapOid = new Oid("1.3.6.1.6.3.1.1.4.1.0");

        public Pdu() : this(PduType.Get) { }
        public Pdu(PduType type) { Type = type; }

        public PduType Type { get; set; }
        public int RequestId { get; set; }
        public int ErrorStatus { get; set; }
        public int ErrorIndex { get; set; }

        /// <summary>GetBulk only: carried in the error status field.</summary>
        public int NonRepeaters { get => ErrorStatus; set => ErrorStatus = value; }

        /// <summary>GetBulk only: carried in the error index field.</summary>
        public int MaxRepetitions { get => ErrorIndex; set => ErrorIndex = value; }

        public VbCollection VbList { get; } = new VbCollection();

        /// <summary>The snmpTrapOID.0 of a received v2 trap or inform.</summary>
        public Oid TrapObjectID { get; set; } = new Oid();

        /// <summary>v1 trap only: the enterprise, generic-trap and specific-trap fields.</summary>
        public Oid Enterprise { get; set; } = new Oid();
        public int Generic { get; set; }
        public int Specific { get; set; }

        internal byte[] Encode()
        {
            var vbs = VbList.SelectMany(vb => Ber.Tlv(0x30, Ber.Encode(vb.Oid).Concat(Ber.Encode(vb.Value ?? new Null())).ToArray()));
            // A v1 trap's agent-addr and time-stamp go out as 0.0.0.0 and 0.
            var fields = Type == PduType.Trap
                ? Ber.Encode(Enterprise).Concat(Ber.Tlv(0x40, new byte[4]))
                    .Concat(Ber.Tlv(0x02, Ber.EncodeSigned(Generic)))
                    .Concat(Ber.Tlv(0x02, Ber.EncodeSigned(Specific)))
                    .Concat(Ber.Tlv(0x43, new byte[] { 0 }))
                : Ber.Tlv(0x02, Ber.EncodeSigned(RequestId))
                    .Concat(Ber.Tlv(0x02, Ber.EncodeSigned(ErrorStatus)))
                    .Concat(Ber.Tlv(0x02, Ber.EncodeSigned(ErrorIndex)));
            return Ber.Tlv((byte)Type, fields.Concat(Ber.Tlv(0x30, vbs.ToArray())).ToArray());
        }

        internal static Pdu Decode(byte tag, byte[] content)
        {
            var pdu = new Pdu((PduType)tag);
            var reader = new BerReader(content);
            if (pdu.Type == PduType.Trap)
            {
                // enterprise, agent-addr, generic-trap, specific-trap, time-stamp
                pdu.Enterprise = Oid.Decode(reader.Read(0x06));
                // The agent-addr and time-stamp are read and dropped, since this stub's Pdu has no
                // fields for them; the library's v1 trap packet keeps both in its trap PDU.
                reader.Read(0x40);
                pdu.Generic = (int)Ber.DecodeSigned(reader.Read(0x02));
                pdu.Specific = (int)Ber.DecodeSigned(reader.Read(0x02));
                reader.Read(0x43);
            }
            else
            {
                pdu.RequestId = (int)Ber.DecodeSigned(reader.Read(0x02));
                pdu.ErrorStatus = (int)Ber.DecodeSigned(reader.Read(0x02));
                pdu.ErrorIndex = (int)Ber.DecodeSigned(reader.Read(0x02));
            }
            var vbs = new BerReader(reader.Read(0x30));
            while (vbs.More)
            {
                var vb = new BerReader(vbs.Read(0x30));
                var oid = Oid.Decode(vb.Read(0x06));
                var value = vb.Read(out var valueTag);
                pdu.VbList.Add(new Vb(oid, Ber.DecodeValue(valueTag, value)));
            }
            if (pdu.Type == PduType.V2Trap || pdu.Type == PduType.Inform)
            {
                if (pdu.VbList.FirstOrDefault(vb => vb.Oid == s_snmpTrapOid)?.Value is Oid trapOid)
                    pdu.TrapObjectID = trapOid;
                pdu.VbList.RemoveAll(vb => vb.Oid == s_sysUpTime || vb.Oid == s_snmpTrapOid);
            }
            return pdu;
        }
    }

    /// <summary>A community-based SNMP message: version, community and one PDU.</summary>
    public abstract class SnmpPacket
    {
        protected SnmpPacket(SnmpVersion version) { Version = version; }

        public SnmpVersion Version { get; }
        public OctetString Community { get; set; } = new OctetString();
        public Pdu Pdu { get; internal set; } = new Pdu();

        /// <summary>Reads the version field of an encoded message.</summary>
        public static int GetProtocolVersion(byte[] buffer, int length)
        {
            var message = new BerReader(new BerReader(buffer, length).Read(0x30));
            return (int)Ber.DecodeSigned(message.Read(0x02));
        }

        public byte[] encode()
        {
            return Ber.Tlv(0x30, Ber.Tlv(0x02, Ber.EncodeSigned((int)Version))
                .Concat(Ber.Encode(Community ?? new OctetString()))
                .Concat(Pdu.Encode()).ToArray());
        }

        /// <summary>Decodes a message of this packet's version; returns the octets read.</summary>
        public int decode(byte[] buffer, int length)
        {
            var outer = new BerReader(buffer, length);
            var message = new BerReader(outer.Read(0x30));
            var version = (int)Ber.DecodeSigned(message.Read(0x02));
            if (version != (int)Version)
                throw new FormatException($"SNMP version {version} where {(int)Version} was expected");
            Community = new OctetString(message.Read(0x04));
            var pdu = message.Read(out var pduTag);
            Pdu = Pdu.Decode(pduTag, pdu);
            return outer.Position;
        }
    }

    public class SnmpV1Packet : SnmpPacket
    {
        public SnmpV1Packet() : base(SnmpVersion.Ver1) { }
    }

    public class SnmpV2Packet : SnmpPacket
    {
        public SnmpV2Packet() : base(SnmpVersion.Ver2) { }
    }

    public class SnmpV1TrapPacket : SnmpPacket
    {
        public SnmpV1TrapPacket() : base(SnmpVersion.Ver1) { Pdu = new Pdu(PduType.Trap); }
    }

    /// <summary>Sends requests to one agent over UDP and waits for the matching response.</summary>
    public class UdpTarget : IDisposable
    {
        private static readonly Random s_random = new Random();
        private readonly IPEndPoint m_peer;
        private readonly Socket m_socket;

        /// <param name="timeout">Milliseconds to wait for each attempt.</param>
        /// <param name="retry">Attempts made after the first one times out.</param>
        public UdpTarget(IPAddress peer, int port, int timeout, int retry)
        {
            m_peer = new IPEndPoint(peer, port);
            Timeout = timeout;
            Retry = retry;
            m_socket = new Socket(peer.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            m_socket.Bind(new IPEndPoint(peer.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0));
        }

        public int Timeout { get; }
        public int Retry { get; }

        /// <summary>Sends the PDU (v1 or v2c per the parameters) and returns the response packet.</summary>
        public SnmpPacket Request(Pdu pdu, AgentParameters agentParameters)
        {
            // Only v1 and v2c pass here, while the library's UdpTarget also serves SNMPv3
            // requests; any other version gives NotSupportedException before anything is sent.
            if (agentParameters.Version != SnmpVersion.Ver1 && agentParameters.Version != SnmpVersion.Ver2)
                throw new NotSupportedException($"SNMP version {agentParameters.Version} is not supported");
            if (pdu.RequestId == 0)
                lock (s_random) pdu.RequestId = s_random.Next(1, int.MaxValue);

            var request = NewPacket(agentParameters.Version);
            request.Community = agentParameters.Community;
            request.Pdu = pdu;
            var requestBytes = request.encode();
            var buffer = new byte[65536];

            for (var attempt = 0; attempt <= Retry; attempt++)
            {
                m_socket.SendTo(requestBytes, m_peer);
                var deadline = DateTime.UtcNow.AddMilliseconds(Timeout);
                while (true)
                {
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !m_socket.Poll((int)(left.TotalMilliseconds * 1000), SelectMode.SelectRead))
                        break;
                    EndPoint from = new IPEndPoint(m_peer.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
                    int received;
                    try
                    {
                        received = m_socket.ReceiveFrom(buffer, ref from);
                    }
                    catch (SocketException)
                    {
                        continue;
                    }
                    var response = NewPacket(agentParameters.Version);
                    try
                    {
                        response.decode(buffer, received);
                    }
                    catch (FormatException)
                    {
                        continue;
                    }
                    if (response.Pdu.RequestId == pdu.RequestId)
                        return response;
                }
            }
            throw new TimeoutException($"No SNMP response from {m_peer} after {Retry + 1} attempt(s)");
        }

        public void Dispose()
        {
            m_socket.Close();
        }

        private static SnmpPacket NewPacket(SnmpVersion version) =>
            version == SnmpVersion.Ver1 ? (SnmpPacket)new SnmpV1Packet() : new SnmpV2Packet();
    }

    internal static class Ber
    {
        internal static byte[] Encode(AsnType value) => Tlv(value.Type, value.EncodeContent());

        internal static byte[] Tlv(byte tag, byte[] content)
        {
            var bytes = new List<byte> { tag };
            if (content.Length < 0x80)
                bytes.Add((byte)content.Length);
            else
            {
                var length = BitConverter.GetBytes(content.Length).Reverse().SkipWhile(b => b == 0).ToArray();
                bytes.Add((byte)(0x80 | length.Length));
                bytes.AddRange(length);
            }
            bytes.AddRange(content);
            return bytes.ToArray();
        }

        /// <summary>Shortest two's complement form.</summary>
        internal static byte[] EncodeSigned(long value)
        {
            var bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)value);
                value >>= 8;
            } while (!((value == 0 && (bytes[0] & 0x80) == 0) || (value == -1 && (bytes[0] & 0x80) != 0)));
            return bytes.ToArray();
        }

        /// <summary>Shortest form with a leading zero octet where the top bit is set.</summary>
        internal static byte[] EncodeUnsigned(ulong value)
        {
            var bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)value);
                value >>= 8;
            } while (value != 0);
            if ((bytes[0] & 0x80) != 0) bytes.Insert(0, 0);
            return bytes.ToArray();
        }

        internal static long DecodeSigned(byte[] content)
        {
            if (content.Length == 0 || content.Length > 8) throw new FormatException("Bad INTEGER length " + content.Length);
            long value = (content[0] & 0x80) != 0 ? -1 : 0;
            foreach (var b in content) value = (value << 8) | b;
            return value;
        }

        internal static ulong DecodeUnsigned(byte[] content)
        {
            if (content.Length == 0 || content.Length > 9) throw new FormatException("Bad unsigned length " + content.Length);
            ulong value = 0;
            foreach (var b in content) value = (value << 8) | b;
            return value;
        }

        internal static AsnType DecodeValue(byte tag, byte[] content)
        {
            switch (tag)
            {
                case 0x02: return new Integer32((int)DecodeSigned(content));
                case 0x04: return new OctetString(content);
                case 0x05: return new Null();
                case 0x06: return Oid.Decode(content);
                case 0x30: return new Sequence(content);
                case 0x40: return new IpAddress(content);
                case 0x41: return new Counter32((uint)DecodeUnsigned(content));
                case 0x42: return new Gauge32((uint)DecodeUnsigned(content));
                case 0x43: return new TimeTicks((uint)DecodeUnsigned(content));
                case 0x44: return new Opaque(content);
                case 0x46: return new Counter64(DecodeUnsigned(content));
                case 0x47: return new UInteger32((uint)DecodeUnsigned(content));
                case 0x80: return new NoSuchObject();
                case 0x81: return new NoSuchInstance();
                case 0x82: return new EndOfMibView();
                default: throw new FormatException($"Unknown ASN.1 type 0x{tag:X2}");
            }
        }
    }

    /// <summary>Reads tag-length-value items one after another.</summary>
    internal class BerReader
    {
        private readonly byte[] m_buffer;
        private readonly int m_end;

        internal BerReader(byte[] buffer) : this(buffer, buffer.Length) { }
        internal BerReader(byte[] buffer, int length)
        {
            m_buffer = buffer;
            m_end = Math.Min(length, buffer.Length);
        }

        internal int Position { get; private set; }
        internal bool More => Position < m_end;

        internal byte[] Read(byte expectedTag)
        {
            var content = Read(out var tag);
            if (tag != expectedTag) throw new FormatException($"ASN.1 type 0x{tag:X2} where 0x{expectedTag:X2} was expected");
            return content;
        }

        internal byte[] Read(out byte tag)
        {
            tag = Next();
            int length = Next();
            if ((length & 0x80) != 0)
            {
                var count = length & 0x7F;
                if (count == 0 || count > 3) throw new FormatException("Unsupported BER length form");
                length = 0;
                for (var i = 0; i < count; i++) length = (length << 8) | Next();
            }
            if (length > m_end - Position) throw new FormatException("BER length runs past the end of the data");
            var content = new byte[length];
            Array.Copy(m_buffer, Position, content, 0, length);
            Position += length;
            return content;
        }

        private byte Next()
        {
            if (Position >= m_end) throw new FormatException("Truncated BER data");
            return m_buffer[Position++];
        }
    }
}
