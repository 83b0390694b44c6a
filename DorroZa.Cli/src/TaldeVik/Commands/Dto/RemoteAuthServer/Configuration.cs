/*
 * Collects remote authentication servers and server groups; both lists start empty rather than
 * null.
 */
using System.Collections.Generic;

namespace DorroZa.Cli.TaldeVik.Commands.Dto.RemoteAuthServer
{
	public class Configuration
	{
		public IList<Server> Servers { get; set; } = new List<Server>();
		public IList<ServerGroup> ServerGroups { get; set; } = new List<ServerGroup>();
	}
}
