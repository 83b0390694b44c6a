/*
 * Wraps one model network node together with its own map from integer reference ids to ports,
 * created empty for each instance so callers can fill it.
 */
using System.Collections.Generic;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1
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
