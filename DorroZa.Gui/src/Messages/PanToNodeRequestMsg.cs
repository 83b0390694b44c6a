using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.Messages
{
    /// <summary>
    /// Asks the topology view to pan to one node.
    /// </summary>
    public class PanToNodeRequestMsg
    {
        public PanToNodeRequestMsg(INetworkNode node)
        {
            Node = node;
        }

        public INetworkNode Node { get; }
    }
}
