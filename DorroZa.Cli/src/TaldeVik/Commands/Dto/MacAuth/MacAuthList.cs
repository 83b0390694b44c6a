/*
 * Describes one MAC authentication list: its identifier, its enable flags and the wildcard
 * addresses per port.
 */
using System.Collections.Generic;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands.Dto.MacAuth
{
	public class MacAuthList
	{
		public string Id { get; set; }
		public bool IsMacAuthListEnabled { get; set; }
		public bool IsMacAuthEnabledOnAnyVlan { get; set; }
		public IDictionary<SingleTaldeVikPortName, List<MacAddressWildcard>> AddressesPerPort { get; set; }

		public MacAuthList()
		{
			// Setting false here matches the bool default, and AddressesPerPort stays null until
			// it is set.
			IsMacAuthEnabledOnAnyVlan = false;
		}
	}
}
