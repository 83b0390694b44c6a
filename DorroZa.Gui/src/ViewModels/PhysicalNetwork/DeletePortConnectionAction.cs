/*
 * Undoable step that deletes the connection between two ports. Redo removes the port connection
 * from the network, and Undo adds one back between the same source and target ports. All four
 * constructor arguments must be non-null.
 */
using System;
using GalaSoft.MvvmLight.Messaging;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
  public class DeletePortConnectionAction : IAction
  {
    private readonly IMessenger m_messenger;
    private readonly INetwork m_network;
    private readonly IPort m_sourcePort;
    private readonly IPort m_targetPort;

    public DeletePortConnectionAction(IMessenger messenger, INetwork network, IPort sourcePort, IPort targetPort)
    {
      if (messenger == null) throw new ArgumentNullException("messenger");
      if (network == null) throw new ArgumentNullException("network");
      if (sourcePort == null) throw new ArgumentNullException("sourcePort");
      if (targetPort == null) throw new ArgumentNullException("targetPort");

      m_messenger = messenger;
      m_network = network;
      m_sourcePort = sourcePort;
      m_targetPort = targetPort;
    }

    public void Redo()
    {
      m_network.RemovePortConnection(m_sourcePort, m_targetPort);
    }

    public void Undo()
    {
      // Re-adds using the same port order as the removal, so source and target keep their roles
      // after an undo.
      m_network.AddPortConnection(true, m_sourcePort, m_targetPort);
    }
  }
}
