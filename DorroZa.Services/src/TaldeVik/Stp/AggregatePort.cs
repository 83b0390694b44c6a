/*
 * Stp aggregate port: a Port with a static flag and a list of member ports.
 */
using System.Collections.Generic;

namespace DorroZa.Services.TaldeVik.Stp
{
	public class AggregatePort : Port
	{
		public bool IsStatic { get; set; }
		public IList<Port> ComponentPorts { get; set; }
	}
}
