/*
 * A server group whose server list holds TACACS servers and starts empty.
 */
using System.Collections.Generic;

namespace DorroZa.Cli.TaldeVik.Commands.Dto.RemoteAuthServer
{

	public class TacacsServerGroup : ServerGroup
	{
		public IList<TacacsServer> Servers { get; set; } = new List<TacacsServer>();
	}
}
