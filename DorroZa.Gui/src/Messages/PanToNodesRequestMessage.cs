using System.Collections.Generic;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.Messages
{
    /// <summary>
    /// Asks the topology view to bring the given nodes into view; null means all nodes.
    /// </summary>
    public class PanToNodesRequestMessage
    {
        public PanToNodesRequestMessage(IEnumerable<INetworkNode> nodes)
        {
            Nodes = nodes;
        }

        public IEnumerable<INetworkNode> Nodes { get; }
    }
}
