/*
 * Attributes tagging SNMP row classes: SnmpEntry holds the entry OID, SnmpIndexField an index
 * part's position, and SnmpField a column number.
 */
using SnmpSharpNet;
using System;

namespace DorroZa.Common.Snmp
{
    /// <summary>
    /// Inherited = false, so a subclass of a tagged class does not carry its OID.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class SnmpEntryAttribute : Attribute
    {
        /// <summary>
        /// The string becomes an Oid only when reflection instantiates this attribute.
        /// </summary>
        public SnmpEntryAttribute(string oid)
        {
            Oid = new Oid(oid);
        }

        public Oid Oid { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SnmpIndexFieldAttribute : Attribute
    {
        public SnmpIndexFieldAttribute(UInt32 pos)
        {
            Position = pos;
        }

        public UInt32 Position { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SnmpFieldAttribute : Attribute
    {
        public SnmpFieldAttribute(UInt32 field)
        {
            Field = field;
        }

        public UInt32 Field { get; }
    }
}
