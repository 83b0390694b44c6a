/*
 * Wraps one physical network node together with a map from integer ids to its ports, which starts
 * empty and is filled in by callers.
 */
using System.Collections.Generic;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2
{
	public class NetworkNodeReference
	{
		public NetworkNodeReference(INetworkNode networkNode)
		{
			NetworkNode = networkNode;
		}

		public IDictionary<int, IPort> PortReferences { get; } = new Dictionary<int, IPort>();

		public INetworkNode NetworkNode { get; }
	}
}
