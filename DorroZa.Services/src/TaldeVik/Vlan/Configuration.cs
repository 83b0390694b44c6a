/*
 * One VLAN's settings: ID, name, tagged, untagged and unconfigured port lists, an Interface that
 * is a 4.x or 5.x subclass, the IGMP snooping flag and the priority.
 */
using System;
using System.Collections.Generic;
using VendorBranding;

namespace DorroZa.Services.TaldeVik.Vlan
{
	public class Configuration
	{
		public UInt32 Vid { get; set; }
		public String Name { get; set; }
		public IList<Port> TaggedPorts { get; set; }
		public IList<Port> UntaggedPorts { get; set; }
		public IList<Port> UnconfiguredPorts { get; set; }
		public Interface Interface { get; set; }
		public Boolean IgmpSnoopingEnabled { get; set; }
		public VlanPriority Priority { get; set; }
	}
}
