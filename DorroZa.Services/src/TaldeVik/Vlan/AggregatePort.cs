/*
 * Vlan aggregate port: a Port plus the list of ports it is built from.
 */
using System.Collections.Generic;

namespace DorroZa.Services.TaldeVik.Vlan
{
	public class AggregatePort : Port
	{
		public IList<Port> ComponentPorts { get; set; }
	}
}
