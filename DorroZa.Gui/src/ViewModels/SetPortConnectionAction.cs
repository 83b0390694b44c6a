/*
 * Undoable linking of two ports. Each port's former peer is recorded, and may be null, so that
 * Undo can restore the links that existed before. Redo always just sets the new link.
 */
using System;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels
{
    public class SetPortConnectionAction : IAction
    {
        private readonly INetwork m_network;
        private readonly IPort m_sourcePort;
        private readonly IPort m_targetPort;
        /// <summary>
        /// Null means the port had no peer before; neither previous port is null-checked.
        /// </summary>
        private readonly IPort m_sourcePreviousOtherPort;
        private readonly IPort m_targetPreviousOtherPort;

        public SetPortConnectionAction(INetwork network, IPort sourcePort, IPort targetPort, IPort sourcePreviousOtherPort, IPort targetPreviousOtherPort)
        {
            if (network == null)
                throw new ArgumentNullException("network");
            if (sourcePort == null)
                throw new ArgumentNullException("sourcePort");
            if (targetPort == null)
                throw new ArgumentNullException("targetPort");

            m_network = network;
            m_sourcePort = sourcePort;
            m_targetPort = targetPort;
            m_sourcePreviousOtherPort = sourcePreviousOtherPort;
            m_targetPreviousOtherPort = targetPreviousOtherPort;
        }

        public void Redo()
        {
            m_network.SetPortConnection(true, m_sourcePort, m_targetPort);
        }

        public void Undo()
        {
            // Remove the new link first unless the two ports were already linked, then reconnect
            // each port to its former peer. A former
            // peer is skipped when it is null or is the other port of this connection.
            if (m_sourcePreviousOtherPort != m_targetPort)
                m_network.RemovePortConnection(m_sourcePort, m_targetPort);
            // Example: if source S was linked to X and target T was free, Undo removes S–T,
            // relinks S to X and leaves T unlinked. If S and T were already linked to each other,
            // every step is skipped and the link stays.
            if (m_sourcePreviousOtherPort != null && (m_sourcePreviousOtherPort != m_targetPort))
                m_network.SetPortConnection(true, m_sourcePort, m_sourcePreviousOtherPort);
            if (m_targetPreviousOtherPort != null && (m_targetPreviousOtherPort != m_sourcePort))
                m_network.SetPortConnection(true, m_targetPort, m_targetPreviousOtherPort);
        }
    }
}
