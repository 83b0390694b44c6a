/*
 * Holds one port's MAC authentication data: trunk and enabled flags, the port name and its
 * wildcard addresses.
 */
using System.Collections.Generic;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands.Dto.MacAuth
{
	public class PortMacAuthInfo
	{
		public bool IsTrunk { get; set; }
		public bool IsEnabled { get; set; }
		public SingleTaldeVikPortName PortName { get; set; }
		public IList<MacAddressWildcard> Addresses { get; set; }
	}
}
