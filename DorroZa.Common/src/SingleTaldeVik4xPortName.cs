/*
 * Formats and compares TaldeVik4.x port names as an optional slot with "/", an optional number
 * prefix, then the port number. Every constructor forwards to the base class. UnqualifiedName is
 * the bare formatted port. QualifiedName adds an "ETH " or "DSL " tag, except for aggregates.
 * ToString shows the qualified form only for DSL ports. Equality needs the same runtime type, plus
 * base equality and matching number and slot.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using DorroZa.Common;

namespace DorroZa.Common
{
	/// <summary>
	/// A TaldeVik4.x port name.
	/// </summary>
	public class SingleTaldeVik4xPortName : SingleTaldeVikPortName, IEquatable<SingleTaldeVik4xPortName>
	{
		public SingleTaldeVik4xPortName(PortType type, uint number)
			: base(type, number)
		{
		}

		public SingleTaldeVik4xPortName(PortType type, uint slot, uint number)
			: base(type, slot, number)
		{
		}

		public SingleTaldeVik4xPortName(PortType type, string portNumberPrefix, uint number)
			: base(type, portNumberPrefix, number)
		{
		}

		public SingleTaldeVik4xPortName(PortType type, string portNumberPrefix, uint slot, uint number)
			: base(type, portNumberPrefix, slot, number)
		{
		}

		public SingleTaldeVik4xPortName(PortType type, string portNumberPrefix, uint? slot, uint number)
			: base(type, portNumberPrefix, slot, number)
		{
		}
		
		public override string UnqualifiedName
		{
			get { return FormatPort(Slot, PortNumberPrefix, Number); }
		}

		public override string QualifiedName
		{
			// Example: Ethernet, slot 1, no prefix, number 4 gives "ETH 1/4". An aggregate gives
			// its unqualified name.
			get { return Type == PortType.Aggregate ? UnqualifiedName : string.Format("{0} {1}", TypeQualifierString, FormatPort(Slot, PortNumberPrefix, Number)); }
		}

		string TypeQualifierString
		{
			get
			{
				switch (Type)
				{
					case PortType.Ethernet:
						return "ETH";
					case PortType.Dsl:
						return "DSL";
					case PortType.Aggregate:
						return "";
					default:
						// Any type other than the three listed throws, and so do QualifiedName and
						// ToString for DSL, because both read this property.
						throw new InvalidOperationException(string.Format("Invalid type: {0}", Type));
				}
			}
		}

		public override string ToString()
		{
			// Only DSL ports show their type tag, so an Ethernet port in slot 2, number 5 prints
			// as "2/5".
			return Type == PortType.Dsl ? QualifiedName : UnqualifiedName;
		}

		internal static string FormatPort(uint? portGroup, string portNumberPrefix, uint portNumber)
		{
			var template = "{0}{1}{2}{3}";
			// Example: slot 2, prefix null, number 5 gives "2/5". No slot, prefix "A", number 3
			// gives "A3". A null prefix becomes empty rather than failing.
			return string.Format(template, portGroup, portGroup.HasValue ? "/" : "", portNumberPrefix ?? "", portNumber);
		}

		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			// An exact type check means a subclass instance never equals an instance of this
			// class, which keeps Equals symmetric.
			if (obj.GetType() != GetType()) return false;
			return Equals((SingleTaldeVik4xPortName)obj);
		}

		public bool Equals(SingleTaldeVik4xPortName other)
		{
			if (other == null) return false;
			if (ReferenceEquals(this, other)) return true;
			return base.Equals(other) && Number == other.Number && Slot == other.Slot;
		}

		public override int GetHashCode()
		{
			// Combines base, number and slot with the 397 multiplier. A null slot hashes to 0.
			return ((base.GetHashCode()*397) ^ (int) Number)*397 ^ Slot.GetHashCode();
		}
	}
}
