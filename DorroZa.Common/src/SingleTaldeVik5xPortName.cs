/*
 * Formats and compares TaldeVik5.0 port names as a lowercase type tag, an optional slot with "_",
 * then the port number, for example "eth1_4". There is no number prefix, so qualified and
 * unqualified names are the same string, and ToString returns it. The static FormatPort overloads
 * are also used to format ranges. Equality and hashing follow the same pattern as the 4.x name:
 * exact runtime type, base equality, number and slot.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using DorroZa.Common;

namespace DorroZa.Common
{
	/// <summary>
	/// A TaldeVik5.0 port name
	/// </summary>
	public class SingleTaldeVik5xPortName : SingleTaldeVikPortName, IEquatable<SingleTaldeVik5xPortName>
	{
		public SingleTaldeVik5xPortName(PortType type, uint number)
			: base(type, number)
		{
		}

		public SingleTaldeVik5xPortName(PortType type, uint slot, uint number)
			: base(type, slot, number)
		{
		}

		public SingleTaldeVik5xPortName(PortType type, uint? slot, uint number)
			: base(type, null, slot, number)
		{
		}
		
		public override string UnqualifiedName
		{
			get { return FormatPort(Type, Slot, Number); }
		}

		public override string QualifiedName
		{
			get { return UnqualifiedName; }
		}

		static string TypeQualifierString(PortType type)
		{
			switch (type)
			{
				case PortType.Ethernet:
					return "eth";
				case PortType.Dsl:
					return "dsl";
				case PortType.Aggregate:
					return "agg";
				default:
					// Types other than Ethernet, Dsl and Aggregate throw here, so every name
					// property and ToString throws for them.
					throw new InvalidOperationException(string.Format("Invalid type: {0}", type));
			}
		}

		public override string ToString()
		{
			return QualifiedName;
		}

		internal static string FormatPort(PortType type, uint? slot, uint port)
		{
			return string.Format("{0}{1}", TypeQualifierString(type), FormatPort(slot, port));
		}

		internal static string FormatPort(uint? slot, uint port)
		{
			// Example: slot null, port 7 gives "7". Slot 2, port 7 gives "2_7". The type tag is
			// added only by the three-argument overload.
			return string.Format("{0}{1}{2}", slot, slot.HasValue ? "_" : "", port);
		}

		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			return Equals((SingleTaldeVik5xPortName)obj);
		}

		public bool Equals(SingleTaldeVik5xPortName other)
		{
			if (other == null) return false;
			if (ReferenceEquals(this, other)) return true;
			return base.Equals(other) && Number == other.Number && Slot == other.Slot;
		}

		public override int GetHashCode()
		{
			return ((base.GetHashCode()*397) ^ (int) Number)*397 ^ Slot.GetHashCode();
		}
	}
}
