/*
 * Holds MAC authentication details as a list of per-port entries.
 */
using System.Collections.Generic;

namespace DorroZa.Cli.TaldeVik.Commands.Dto.MacAuth
{
	public class Settings
	{
		public IList<PortMacAuthInfo> Ports { get; set; }
	}
}
