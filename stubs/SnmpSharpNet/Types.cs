// Stand-in for the SnmpSharpNet library (not served by NuGet): the SNMP value types the
// project uses, each with its BER tag and content encoding. Only the members the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;

namespace SnmpSharpNet
{
    /// <summary>
    /// SNMP value types carry a BER tag byte, fixed by their constructor, and content octets from
    /// EncodeContent, with no tag or length bytes. Counter32, Gauge32 and TimeTicks reuse
    /// UInteger32 under their own tags; NoSuchObject, NoSuchInstance and EndOfMibView reuse Null
    /// with empty content. Oid parses dotted text, orders arc by arc and then by length, and
    /// encodes base-128 with the first two arcs merged: 1.3.6 gives 43 then 6, and Decode splits 43
    /// back into 1 and 3, capping the first arc at 2. Vb pairs an Oid with a value, VbCollection
    /// lists them, and AgentParameters holds a version and community.
    /// </summary>
    public enum SnmpVersion
    {
        Ver1 = 0,
        Ver2 = 1
    }

    /// <summary>Base of every SNMP value; Type is the BER tag.</summary>
    public abstract class AsnType
    {
        protected AsnType(byte type) { Type = type; }

        public byte Type { get; }

        internal abstract byte[] EncodeContent();
    }

    public class Integer32 : AsnType, IComparable<Integer32>
    {
        public Integer32() : this(0) { }
        public Integer32(int value) : base(0x02) { Value = value; }

        public int Value { get; set; }

        public static implicit operator int(Integer32 value) => value.Value;

        internal override byte[] EncodeContent() => Ber.EncodeSigned(Value);
        public int CompareTo(Integer32 other) => Value.CompareTo(other.Value);
        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
        public override bool Equals(object obj) => obj is Integer32 other && other.GetType() == GetType() && other.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
    }

    public class UInteger32 : AsnType, IComparable<UInteger32>
    {
        public UInteger32() : this(0u) { }
        public UInteger32(uint value) : this(0x47, value) { }
        protected UInteger32(byte type, uint value) : base(type) { Value = value; }

        public uint Value { get; set; }

        public static implicit operator uint(UInteger32 value) => value.Value;

        internal override byte[] EncodeContent() => Ber.EncodeUnsigned(Value);
        public int CompareTo(UInteger32 other) => Value.CompareTo(other.Value);
        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
        public override bool Equals(object obj) => obj is UInteger32 other && other.GetType() == GetType() && other.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
    }

    public class Counter32 : UInteger32
    {
        public Counter32() : this(0u) { }
        public Counter32(uint value) : base(0x41, value) { }
    }

    public class Gauge32 : UInteger32
    {
        public Gauge32() : this(0u) { }
        public Gauge32(uint value) : base(0x42, value) { }
    }

    /// <summary>Hundredths of a second.</summary>
    public class TimeTicks : UInteger32
    {
        public TimeTicks() : this(0u) { }
        public TimeTicks(uint value) : base(0x43, value) { }
    }

    public class Counter64 : AsnType, IComparable<Counter64>
    {
        public Counter64() : this(0ul) { }
        public Counter64(ulong value) : base(0x46) { Value = value; }

        public ulong Value { get; set; }

        public static implicit operator ulong(Counter64 value) => value.Value;

        internal override byte[] EncodeContent() => Ber.EncodeUnsigned(Value);
        public int CompareTo(Counter64 other) => Value.CompareTo(other.Value);
        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
        public override bool Equals(object obj) => obj is Counter64 other && other.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
    }

    public class OctetString : AsnType, IEnumerable<byte>
    {
        private readonly byte[] m_data;

        public OctetString() : this(new byte[0]) { }
        public OctetString(string value) : this(Encoding.UTF8.GetBytes(value ?? "")) { }
        public OctetString(byte[] value) : this(0x04, value) { }
        protected OctetString(byte type, byte[] value) : base(type) { m_data = (byte[])(value ?? new byte[0]).Clone(); }

        public int Length => m_data.Length;

        public byte this[int index] => m_data[index];

        /// <summary>True when any octet is not printable text, so ToString gives hex.</summary>
        public bool IsHex => m_data.Any(b => (b < 0x20 || b > 0x7E) && b != (byte)'\r' && b != (byte)'\n' && b != (byte)'\t');

        public byte[] ToArray() => (byte[])m_data.Clone();

        public static explicit operator byte[](OctetString value) => value.ToArray();

        public string ToHexString() => string.Join(" ", m_data.Select(b => b.ToString("X2")));

        internal override byte[] EncodeContent() => ToArray();
        public override string ToString() => IsHex ? ToHexString() : Encoding.ASCII.GetString(m_data);
        public override bool Equals(object obj) => obj is OctetString other && other.GetType() == GetType() && other.m_data.SequenceEqual(m_data);
        public override int GetHashCode() => m_data.Aggregate(17, (h, b) => h * 31 + b);
        public IEnumerator<byte> GetEnumerator() => ((IEnumerable<byte>)m_data).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Opaque : OctetString
    {
        public Opaque() : this(new byte[0]) { }
        public Opaque(byte[] value) : base(0x44, value) { }
    }

    public class IpAddress : AsnType
    {
        private readonly byte[] m_address;

        public IpAddress() : this(IPAddress.Any) { }
        public IpAddress(IPAddress address) : this(address.GetAddressBytes()) { }
        internal IpAddress(byte[] address) : base(0x40)
        {
            if (address.Length != 4)
                throw new FormatException("IpAddress takes 4 octets, got " + address.Length);
            m_address = (byte[])address.Clone();
        }

        public IPAddress ToIPAddress() => new IPAddress(m_address);

        internal override byte[] EncodeContent() => (byte[])m_address.Clone();
        public override string ToString() => ToIPAddress().ToString();
        public override bool Equals(object obj) => obj is IpAddress other && other.m_address.SequenceEqual(m_address);
        public override int GetHashCode() => BitConverter.ToInt32(m_address, 0);
    }

    /// <summary>A constructed value kept as its raw content octets.</summary>
    public class Sequence : AsnType
    {
        private readonly byte[] m_content;

        public Sequence() : this(new byte[0]) { }
        public Sequence(byte[] content) : base(0x30) { m_content = (byte[])(content ?? new byte[0]).Clone(); }

        internal override byte[] EncodeContent() => (byte[])m_content.Clone();
        public override string ToString() => string.Join(" ", m_content.Select(b => b.ToString("X2")));
    }

    public class Null : AsnType
    {
        public Null() : this(0x05) { }
        protected Null(byte type) : base(type) { }

        internal override byte[] EncodeContent() => new byte[0];
        public override string ToString() => GetType().Name;
        public override bool Equals(object obj) => obj != null && obj.GetType() == GetType();
        public override int GetHashCode() => Type;
    }

    public class NoSuchObject : Null
    {
        public NoSuchObject() : base(0x80) { }
    }

    public class NoSuchInstance : Null
    {
        public NoSuchInstance() : base(0x81) { }
    }

    public class EndOfMibView : Null
    {
        public EndOfMibView() : base(0x82) { }
    }

    /// <summary>An object identifier; compares arc by arc, text form "1.3.6.1...".</summary>
    public class Oid : AsnType, IEnumerable<uint>, IComparable<Oid>
    {
        private readonly uint[] m_arcs;

        public Oid() : this(new uint[0]) { }

        public Oid(uint[] arcs) : base(0x06) { m_arcs = (uint[])(arcs ?? new uint[0]).Clone(); }

        public Oid(string oid)
            : this((oid ?? "").Trim().Trim('.').Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => uint.Parse(s, CultureInfo.InvariantCulture)).ToArray())
        {
        }

        public static Oid NullOid() => new Oid(new uint[] { 0, 0 });

        public int Length => m_arcs.Length;

        public uint this[int index] => m_arcs[index];

        /// <summary>True when <paramref name="leaf"/> starts with this OID (or equals it).</summary>
        public bool IsRootOf(Oid leaf) =>
            leaf != null && leaf.Length >= Length && m_arcs.SequenceEqual(leaf.m_arcs.Take(Length));

        public int CompareTo(Oid other)
        {
            if (other == null) return 1;
            for (var i = 0; i < Math.Min(Length, other.Length); i++)
                if (m_arcs[i] != other.m_arcs[i])
                    return m_arcs[i].CompareTo(other.m_arcs[i]);
            return Length.CompareTo(other.Length);
        }

        public static bool operator ==(Oid a, Oid b) => ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
        public static bool operator !=(Oid a, Oid b) => !(a == b);

        public override bool Equals(object obj) => obj is Oid other && other.m_arcs.SequenceEqual(m_arcs);
        public override int GetHashCode() => m_arcs.Aggregate(17, (h, a) => h * 31 + (int)a);
        public override string ToString() => string.Join(".", m_arcs.Select(a => a.ToString(CultureInfo.InvariantCulture)));
        public IEnumerator<uint> GetEnumerator() => ((IEnumerable<uint>)m_arcs).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override byte[] EncodeContent()
        {
            var bytes = new List<byte>();
            if (m_arcs.Length == 0) return bytes.ToArray();
            var first = m_arcs.Length == 1 ? m_arcs[0] * 40 : m_arcs[0] * 40 + m_arcs[1];
            foreach (var arc in new[] { first }.Concat(m_arcs.Skip(2)))
            {
                var chunk = new Stack<byte>();
                var v = arc;
                chunk.Push((byte)(v & 0x7F));
                while ((v >>= 7) != 0) chunk.Push((byte)(0x80 | (v & 0x7F)));
                bytes.AddRange(chunk);
            }
            return bytes.ToArray();
        }

        internal static Oid Decode(byte[] content)
        {
            var arcs = new List<uint>();
            uint v = 0;
            foreach (var b in content)
            {
                v = (v << 7) | (uint)(b & 0x7F);
                if ((b & 0x80) != 0) continue;
                if (arcs.Count == 0)
                {
                    var x = Math.Min(v / 40, 2u);
                    arcs.Add(x);
                    arcs.Add(v - x * 40);
                }
                else arcs.Add(v);
                v = 0;
            }
            return new Oid(arcs.ToArray());
        }
    }

    /// <summary>A variable binding: an OID and its value.</summary>
    public class Vb
    {
        public Vb() : this(new Oid(), new Null()) { }
        public Vb(Oid oid) : this(oid, new Null()) { }
        public Vb(Oid oid, AsnType value)
        {
            Oid = oid;
            Value = value;
        }

        public Oid Oid { get; set; }
        public AsnType Value { get; set; }

        public override string ToString() => $"{Oid}: {Value}";
    }

    public class VbCollection : List<Vb>
    {
        public VbCollection() { }
        public VbCollection(IEnumerable<Vb> vbs) : base(vbs) { }

        /// <summary>Adds a binding with a Null value, as requests carry.</summary>
        public void Add(Oid oid) => Add(new Vb(oid));
    }

    public class AgentParameters
    {
        public AgentParameters(OctetString community) : this(SnmpVersion.Ver1, community) { }
        public AgentParameters(SnmpVersion version, OctetString community)
        {
            Version = version;
            Community = community;
        }

        public SnmpVersion Version { get; set; }
        public OctetString Community { get; set; }
    }
}
