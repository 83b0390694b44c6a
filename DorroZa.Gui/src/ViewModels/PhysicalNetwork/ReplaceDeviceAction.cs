/*
 * Undo step for a node replacement in a network. Redo removes the old node and adds the new one,
 * and Undo does the reverse, so the two calls swap which of the two nodes the network holds.
 */
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
    public class ReplaceDeviceAction : IAction
    {
        private readonly INetwork m_network;
        private readonly INetworkNode m_old;
        private readonly INetworkNode m_new;

        public ReplaceDeviceAction(INetwork network, INetworkNode old, INetworkNode @new)
        {
            m_network = network;
            m_old = old;
            m_new = @new;
        }

        public void Redo()
        {
            m_network.RemoveNode(m_old);
            m_network.AddOrUpdateNode(m_new, false);
        }

        public void Undo()
        {
            m_network.RemoveNode(m_new);
            m_network.AddOrUpdateNode(m_old, false);
        }
    }
}
