using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.Messages
{
    /// <summary>
    /// Asks the lists that show nodes to select this node.
    /// </summary>
    public class SelectNodeMessage
    {
        public SelectNodeMessage(INetworkNode select)
        {
            Select = select;
        }

        public INetworkNode Select { get; }
    }
}
