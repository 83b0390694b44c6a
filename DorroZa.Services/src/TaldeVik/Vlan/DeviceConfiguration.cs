/*
 * A device's port list together with its per-VLAN configurations.
 */
using System.Collections.Generic;

namespace DorroZa.Services.TaldeVik.Vlan
{
	public class DeviceConfiguration
	{
		public IList<Port> AllPorts { get; set; }
		public IList<Configuration> Configurations { get; set; }
	}
}
