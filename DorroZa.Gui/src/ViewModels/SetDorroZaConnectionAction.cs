/*
 * Undoable replacement of network connections: Redo removes every previous connection and then
 * adds the new one, while Undo reverses this. For example, with previous connections A and B and
 * new connection C, Redo leaves C in place of A and B, and Undo removes C and restores A and B.
 * With no previous connections, only C is added and removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels
{
    public class SetDorroZaConnectionAction : IAction
    {
        private readonly INetwork m_network;
        private readonly IDorroZaConnection m_connection;
        private readonly IDorroZaConnection[] m_previousConnections;

        public SetDorroZaConnectionAction(INetwork network, IDorroZaConnection connection, IEnumerable<IDorroZaConnection> previousConnections)
        {
            if (network == null)
                throw new ArgumentNullException("network");
            if (connection == null)
                throw new ArgumentNullException("connection");
            if (previousConnections == null)
                throw new ArgumentNullException("previousConnections");

            m_network = network;
            m_connection = connection;
            // Copied so the set restored by Undo stays fixed whatever happens to the caller's
            // sequence.
            m_previousConnections = previousConnections.ToArray();
        }

        public void Redo()
        {
            foreach (var connection in m_previousConnections)
            {
                m_network.RemoveConnection(connection);
            }
            m_network.AddConnection(m_connection);
        }

        public void Undo()
        {
            // Runs in the reverse order of Redo, removing the new connection before the old ones
            // return.
            m_network.RemoveConnection(m_connection);
            foreach (var connection in m_previousConnections)
            {
                m_network.AddConnection(connection);
            }
        }
    }
}
