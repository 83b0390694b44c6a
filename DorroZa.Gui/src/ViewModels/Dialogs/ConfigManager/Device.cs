/*
 * Plain data holder for a device's id, IP address, hostname and location. A node fills all four
 * from its own values; without a node they keep their defaults, an empty Guid and null strings.
 */
using System;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Dialogs.ConfigManager
{
  public class Device : IDevice
  {
    public Guid Id { get; set; }

    public string IPAddress { get; set; }

    public string Hostname { get; set; }

    public string Location { get; set; }

    public Device(IVendorDeviceNode node = null)
    {
      if (node != null)
      {
        Id = node.Id;
        IPAddress = node.IPAddress.ToString();
        Hostname = node.Hostname;
        Location = node.Location;
      }
    }
  }
}
