/*
 * Vlan view of a switch port: name, LLDP port ID, Rstp flags and Frnt M and N flags, with a nested
 * class for each flag group.
 */
using System;
using DorroZa.Common;

namespace DorroZa.Services.TaldeVik.Vlan
{
	public class Port
	{
		/// <summary>
		/// Both attribute objects are created here, so VlanService's mappers can read Rstp and Frnt
		/// without null checks unless a caller sets them to null.
		/// </summary>
		public Port()
		{
			Rstp = new RstpAttributes();
			Frnt = new FrntAttributes();
		}

		public class RstpAttributes
		{
			public Boolean IsEnabled { get; set; }
			public Boolean IsAdminEdge { get; set; }
		}

		public class FrntAttributes
		{
			public Boolean IsMPort { get; set; }
			public Boolean IsNPort { get; set; }
			/// <summary>
			/// Computed rather than stored, so it has no setter and tracks the two flags.
			/// </summary>
			public Boolean IsEitherPort { get { return IsMPort || IsNPort; } }
		}

		public LldpPortId PortId { get; set; }
		public SingleTaldeVikPortName PortName { get; set; }
		public RstpAttributes Rstp { get; set; }
		public FrntAttributes Frnt { get; set; }

		public override string ToString()
		{
			return PortName?.ToString() ?? "<null port name>";
		}
	}
}
