/*
 * Describes a span of TaldeVik4.x ports from start to end, formatted with the single 4.x name
 * formatter so slots and prefix appear on both ends. The constructors forward to the base with
 * optional prefix and slots; the prefix-only overload leaves both slots null. ToString tags only
 * DSL ranges, while QualifiedName always tags them and uses "ETH" for every non-DSL type. Equality
 * needs an exact runtime type match, plus base equality and identical numbers and slots.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using DorroZa.Common;

namespace DorroZa.Common
{
	public class TaldeVik4xPortNameRange : TaldeVikPortNameRange, IEquatable<TaldeVik4xPortNameRange>
	{
		public TaldeVik4xPortNameRange(PortType type, uint startNumber, uint endNumber)
			: base(type, startNumber, endNumber)
		{ }

		/// <summary>
		/// No slot range is set here; the slots are left empty.
		/// </summary>
		public TaldeVik4xPortNameRange(PortType type, string portNumberPrefix, uint startNumber, uint endNumber)
			: base(type, portNumberPrefix, startNumber, endNumber, (uint?)null, (uint?)null)
		{
		}

		public TaldeVik4xPortNameRange(PortType type, string portNumberPrefix, uint startNumber, uint endNumber, uint startSlot, uint endSlot)
			: base(type, portNumberPrefix, startNumber, endNumber, startSlot, endSlot)
		{
		}

		public TaldeVik4xPortNameRange(PortType type, uint startNumber, uint endNumber, uint startSlot, uint endSlot)
			: base(type, startNumber, endNumber, startSlot, endSlot)
		{
		}

		public TaldeVik4xPortNameRange(PortType type, string portNumberPrefix, uint startNumber, uint endNumber,
			uint? startSlot, uint? endSlot)
			: base(type, portNumberPrefix, startNumber, endNumber, startSlot, endSlot)
		{
		}

		public TaldeVik4xPortNameRange(PortType type, uint startNumber, uint endNumber,
			uint? startSlot, uint? endSlot)
			: base(type, startNumber, endNumber, startSlot, endSlot)
		{
		}

		public override string ToString()
		{
			// Example: Ethernet, no slots, no prefix, ports 1 to 8 gives "1-8". The same range as
			// DSL gives "DSL 1-8".
			return string.Format("{0}{1}-{2}", TypePrefix, SingleTaldeVik4xPortName.FormatPort(StartSlot, PortNumberPrefix, StartNumber),
				SingleTaldeVik4xPortName.FormatPort(EndSlot, PortNumberPrefix, EndNumber));
		}

		string TypePrefix
		{
			get
			{
				// Only DSL ranges get a tag in ToString, so other types print as the bare range.
				return Type == PortType.Dsl ? TypePrefixNoExceptions : "";
			}
		}

		string TypePrefixNoExceptions
		{
			get
			{
				switch (Type)
				{
					case PortType.Dsl:
						// The trailing space matters only for DSL; "ETH" is joined straight to the
						// first port.
						return "DSL ";
					case PortType.Ethernet:
						return "ETH";
					default:
						// Aggregate and any other type fall through to "ETH" instead of throwing,
						// unlike the single-port name.
						return "ETH";
				}
			}
		}

		public override string QualifiedName
		{
			get
			{
				// Example: Ethernet, slots 1 to 1, ports 1 to 4 gives "ETH1/1-1/4". DSL gives "DSL
				// 1/1-1/4".
				return string.Format("{0}{1}-{2}", TypePrefixNoExceptions,
					SingleTaldeVik4xPortName.FormatPort(StartSlot, PortNumberPrefix, StartNumber),
					SingleTaldeVik4xPortName.FormatPort(EndSlot, PortNumberPrefix, EndNumber));
			}
		}

		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			// An exact type check keeps a range from equaling a subclass instance, so Equals stays
			// symmetric.
			if (obj.GetType() != GetType()) return false;
			return Equals((TaldeVik4xPortNameRange)obj);
		}

		public bool Equals(TaldeVik4xPortNameRange other)
		{
			if (other == null) return false;
			if (ReferenceEquals(this, other)) return true;
			return base.Equals(other) && StartNumber == other.StartNumber && EndNumber == other.EndNumber
				&& StartSlot == other.StartSlot && EndSlot == other.EndSlot;
		}

		public override int GetHashCode()
		{
			// Folds base hash, start, end and both slots with the 397 multiplier. Null slots
			// contribute 0.
			return (((((base.GetHashCode() * 397) ^ (int)StartNumber) * 397) ^ (int)EndNumber) * 397 ^ StartSlot.GetHashCode()) * 397 ^ EndSlot.GetHashCode();
		}
	}
}
