/*
 * Describes a span of TaldeVik5.0 ports as one lowercase type tag followed by start and end ports,
 * each formatted by the single 5.x formatter with an optional "slot_" part. There is no number
 * prefix, and ToString returns QualifiedName. Equality needs an exact runtime type match, plus
 * base equality and identical numbers and slots, and the hash folds the same fields.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using DorroZa.Common;

namespace DorroZa.Common
{
	public class TaldeVik50PortNameRange : TaldeVikPortNameRange, IEquatable<TaldeVik50PortNameRange>
	{
		public TaldeVik50PortNameRange(PortType type, uint startNumber, uint endNumber)
			: base(type, startNumber, endNumber)
		{ }

		public TaldeVik50PortNameRange(PortType type, uint startNumber, uint endNumber, uint startSlot, uint endSlot)
			: base(type, startNumber, endNumber, startSlot, endSlot)
		{
		}

		public TaldeVik50PortNameRange(PortType type, uint startNumber, uint endNumber,
			uint? startSlot, uint? endSlot)
			: base(type, startNumber, endNumber, startSlot, endSlot)
		{
		}

		public override string ToString()
		{
			return QualifiedName;
		}



		string TypePrefixNoExceptions
		{
			get
			{
				switch (Type)
				{
					case PortType.Dsl:
						return "dsl";
					case PortType.Ethernet:
						return "eth";
					default:
						// Aggregate and any other type become "eth" here, whereas a single 5.x
						// port name would use "agg" or throw.
						return "eth";
				}
			}
		}

		public override string QualifiedName
		{
			get
			{
				// Example: Dsl, slots 0 to 0, ports 1 to 24 gives "dsl0_1-0_24". Without slots it
				// gives "dsl1-24". The tag appears once, before the start port only.
				return string.Format("{0}{1}-{2}", TypePrefixNoExceptions,
					SingleTaldeVik5xPortName.FormatPort(StartSlot, StartNumber),
					SingleTaldeVik5xPortName.FormatPort(EndSlot, EndNumber));
			}
		}

		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			return Equals((TaldeVik50PortNameRange)obj);
		}

		public bool Equals(TaldeVik50PortNameRange other)
		{
			if (other == null) return false;
			if (ReferenceEquals(this, other)) return true;
			return base.Equals(other) && StartNumber == other.StartNumber && EndNumber == other.EndNumber
				&& StartSlot == other.StartSlot && EndSlot == other.EndSlot;
		}

		public override int GetHashCode()
		{
			return (((((base.GetHashCode() * 397) ^ (int)StartNumber) * 397) ^ (int)EndNumber) * 397 ^ StartSlot.GetHashCode()) * 397 ^ EndSlot.GetHashCode();
		}
	}
}
