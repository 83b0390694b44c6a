/*
 * Undoable step that adds one connection to a network: Redo adds it and Undo removes that same
 * connection instance. Both references are checked for null up front, so neither step can
 * dereference null.
 */
using System;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
  public class AddConnectionAction : IAction
  {
    private readonly INetwork m_network;
    private readonly IConnection m_connection;

    public AddConnectionAction(INetwork network, IConnection connection)
    {
      if (network == null) throw new ArgumentNullException("network");
      if (connection == null) throw new ArgumentNullException("connection");

      m_network = network;
      m_connection = connection;
    }

    public void Redo()
    {
      m_network.AddConnection(m_connection);
    }

    public void Undo()
    {
      m_network.RemoveConnection(m_connection);
    }
  }
}
