/*
 * Copies the name, type, LLDP port ID and interface index of a vendor port into a read-only IPort
 * for alarm processing. A null port is rejected.
 */
using System;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.Alarms
{
	public class Port : IPort
	{
		public Port( IVendorPort port )
		{
			if( port == null ) throw new ArgumentNullException( nameof( port ) );

			this.Name = port.Name;
			this.PortType = port.Type;
			this.PortId = port.PortId;
			this.TaldeVikInterfaceIndex = port.InterfaceIndex;
		}

		public BasePortName Name { get; }
		public PortType PortType { get; }
		public LldpPortId PortId { get; }
		public int TaldeVikInterfaceIndex { get; }
	}
}
