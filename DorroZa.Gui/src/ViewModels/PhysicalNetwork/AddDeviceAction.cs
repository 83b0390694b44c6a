/*
 * Undoable step that adds a batch of device nodes to a network and removes each of them again on
 * Undo; an empty batch makes both steps do nothing.
 */
using System;
using System.Collections.Generic;
using DorroZa.Common;
using System.Linq;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
  public class AddDeviceAction : IAction
  {
    private readonly INetwork m_network;
    private readonly INetworkNode[] m_devices;

    public AddDeviceAction(INetwork network, IEnumerable<INetworkNode> devices)
    {
      if (network == null) throw new ArgumentNullException("network");
      if (devices == null) throw new ArgumentNullException("devices");

      m_network = network;
      // Copied to an array so Redo and Undo work on one fixed set, even if the caller's sequence
      // is lazy or changes later.
      m_devices = devices.ToArray();
    }

    public void Redo()
    {
      foreach (var device in m_devices)
        m_network.AddOrUpdateNode(device, false);
    }

    public void Undo()
    {
      foreach (var device in m_devices)
        m_network.RemoveNode(device);
    }
  }
}
