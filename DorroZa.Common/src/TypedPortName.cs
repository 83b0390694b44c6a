/*
 * Base for port names that carry a port type and a number prefix. Equality compares only these two
 * fields and accepts any TypedPortName subclass, so subclasses add checks for their own fields.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using DorroZa.Common;

namespace DorroZa.Common
{
	public abstract class TypedPortName : BasePortName
	{
		protected TypedPortName( PortType type, string portNumberPrefix )
		{
			Type = type;
			// Aggregate ports always get the prefix "A", and the argument is ignored.
			PortNumberPrefix = type == PortType.Aggregate ? "A" : portNumberPrefix;
		}

		public PortType Type {get; private set; }

		public bool IsPhysical
		{
			get { return Type != PortType.Aggregate; }
		}

		public string PortNumberPrefix { get; private set; }

		public override bool Equals( object other )
		{
			if ( other == null )
				return false;
			if ( ReferenceEquals( this, other ) )
				return true;
			var otherName = other as TypedPortName;
			if ( otherName == null )
				return false;
			// The static string.Equals treats two null prefixes as equal, and GetHashCode gives a
			// null prefix 0 to match.
			return Type == otherName.Type && string.Equals(PortNumberPrefix, otherName.PortNumberPrefix);
		}

		public override int GetHashCode()
		{
			return ((int)Type * 397) ^ (PortNumberPrefix != null ? PortNumberPrefix.GetHashCode() : 0);
		}
	}
}
