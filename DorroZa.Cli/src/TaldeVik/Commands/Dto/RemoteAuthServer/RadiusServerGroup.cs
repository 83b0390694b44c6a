/*
 * A server group whose server list holds RADIUS servers and starts empty.
 */
using System.Collections.Generic;

namespace DorroZa.Cli.TaldeVik.Commands.Dto.RemoteAuthServer
{

	public class RadiusServerGroup : ServerGroup
	{
		public IList<RadiusServer> Servers { get; set; } = new List<RadiusServer>();
	}
}
