/*
 * Formats a typed port range in the 5.x style by writing each end as a type prefix, an optional
 * slot with a dash, and the number, joined by "..". Equality demands the exact same runtime type,
 * equal base data and equal numbers and slots, and the hash mixes the same fields.
 */
using System;

namespace DorroZa.Common
{
    /// <summary>
    /// A TaldeVik 5.1+ port range in the ".." syntax, e.g. "eth1..eth4" or, with slots,
    /// "eth1-2..eth1-4".
    /// </summary>
    public class TaldeVik5xPortNameRange : TaldeVikPortNameRange, IEquatable<TaldeVik5xPortNameRange>
    {
        public TaldeVik5xPortNameRange(PortType type, uint startNumber, uint endNumber)
            : base(type, startNumber, endNumber)
        {
        }

        public TaldeVik5xPortNameRange(PortType type, uint startNumber, uint endNumber, uint? startSlot, uint? endSlot)
            : base(type, startNumber, endNumber, startSlot, endSlot)
        {
        }

        public override string QualifiedName
        {
            // Start slot 1, number 2 and end slot 1, number 4 on Ethernet give "eth1-2..eth1-4";
            // without slots, numbers 1 and 4 give "eth1..eth4".
            get { return string.Format("{0}..{1}", FormatPort(StartSlot, StartNumber), FormatPort(EndSlot, EndNumber)); }
        }

        private string FormatPort(uint? slot, uint number)
        {
            // Dsl and Aggregate have their own prefixes; every other type is written as "eth".
            var type = Type == PortType.Dsl ? "dsl" : Type == PortType.Aggregate ? "agg" : "eth";
            // A null slot formats as empty text and adds no dash.
            return string.Format("{0}{1}{2}{3}", type, slot, slot.HasValue ? "-" : "", number);
        }

        public override string ToString()
        {
            return QualifiedName;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check means a range of another subclass with the same numbers is
            // never equal.
            if (obj.GetType() != GetType()) return false;
            return Equals((TaldeVik5xPortNameRange)obj);
        }

        public bool Equals(TaldeVik5xPortNameRange other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return base.Equals(other) && StartNumber == other.StartNumber && EndNumber == other.EndNumber
                && StartSlot == other.StartSlot && EndSlot == other.EndSlot;
        }

        public override int GetHashCode()
        {
            // A null slot adds 0 to the hash, and numbers above int.MaxValue become negative ints
            // when cast.
            return (((((base.GetHashCode() * 397) ^ (int)StartNumber) * 397) ^ (int)EndNumber) * 397 ^ StartSlot.GetHashCode()) * 397 ^ EndSlot.GetHashCode();
        }
    }
}
