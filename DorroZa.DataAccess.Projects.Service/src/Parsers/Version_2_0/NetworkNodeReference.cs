/*
 * Pairs one model network node with a map from integer reference ids to its ports. Each instance
 * starts with its own new, empty map.
 */
using System.Collections.Generic;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_0
{
    public class NetworkNodeReference
    {
        public NetworkNodeReference(INetworkNode networkNode)
        {
            NetworkNode = networkNode;
        }

        public INetworkNode NetworkNode { get; }
        public IDictionary<int, IPort> PortReferences { get; } = new Dictionary<int, IPort>();
    }
}
