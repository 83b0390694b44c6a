/*
 * Holds a device's Stp settings: an enabled flag, the bridge priority and one configuration per
 * port.
 */
using System;
using System.Collections.Generic;

namespace DorroZa.Services.TaldeVik.Stp
{
	public class Configuration
	{
		public Int32 BridgePriority { get; set; }
		public IEnumerable<PortConfiguration> Ports { get; set; }
		public bool Enabled { get; set; }
	}
}
