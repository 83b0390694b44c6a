/*
 * Carries one port's Stp settings: its name, an enabled flag and an admin-edge flag.
 */
using System;
using DorroZa.Common;

namespace DorroZa.Services.TaldeVik.Stp
{
	public class PortConfiguration
	{
		/// <summary>
		/// Sets all three properties at once; they stay settable afterwards.
		/// </summary>
		public PortConfiguration(SingleTaldeVikPortName portName, bool enable, bool adminEdge)
		{
			PortName = portName;
			Enabled = enable;
			AdminEdge = adminEdge;
		}

		public SingleTaldeVikPortName PortName { get; set; }
		public Boolean Enabled { get; set; }
		public Boolean AdminEdge { get; set; }
	}
}
