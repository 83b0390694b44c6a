/*
 * Groups every MAC authentication list with the device's list of ports.
 */
using System.Collections.Generic;

namespace DorroZa.Cli.TaldeVik.Commands.Dto.MacAuth
{
	public class MacAuthenticationSettings
	{
		public IList<MacAuthList> MacAuthList { get; set; }
		public IList<Port> DevicePorts { get; set; }
	}
}
