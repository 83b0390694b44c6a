using System;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
	/// <summary>
	/// Undoable removal of one link; Redo performs the removal and Undo puts the same connection
	/// instance back.
	/// </summary>
	public class RemoveConnectionAction : IAction
	{
		private readonly INetwork m_network;
		private readonly IConnection m_connection;

		public RemoveConnectionAction(INetwork network, IConnection connection)
		{
			if (network == null)
				throw new ArgumentNullException("network");

			if (connection == null)
				throw new ArgumentNullException("connection");

			m_network = network;
			m_connection = connection;
		}

		/// <summary>
		/// Redo is also the first execution, so the action is expected to run through Redo rather
		/// than removing the link beforehand.
		/// </summary>
		public void Redo()
		{
			m_network.RemoveConnection(m_connection);
		}

		public void Undo()
		{
			// The removal disposed the link's port connections, which cleared their ports; the
			// ports take them back before the link returns.
			if (m_connection is IAggregatePortConnection aggregateConnection)
				foreach (var portConnection in aggregateConnection.PortConnections)
					portConnection.SourcePort.PortConnection = portConnection.TargetPort.PortConnection = portConnection;
			m_network.AddConnection(m_connection);
		}
	}
}
