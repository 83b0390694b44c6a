/*
 * Undoable deletion of a set of network nodes: Redo removes each node, and Undo adds each one back
 * in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels
{
    public class DeleteDeviceAction : IAction
    {
        private readonly INetwork m_network;
        private readonly INetworkNode[] m_nodes;

        public DeleteDeviceAction(INetwork network, IEnumerable<INetworkNode> nodes)
        {
            if (network == null)
                throw new ArgumentNullException("network");
            if (nodes == null)
                throw new ArgumentNullException("nodes");

            m_network = network;
            // Copied to an array so the sequence is enumerated once, and later changes to it
            // cannot alter what Undo restores.
            m_nodes = nodes.ToArray();

        }

        public void Redo()
        {
            foreach(var node in m_nodes)
                m_network.RemoveNode(node);  
        }

        public void Undo()
        {
            foreach (var node in m_nodes)
                m_network.AddOrUpdateNode(node, false);
        }
    }
}
