/*
 * Creates a device that is either blank or filled from a vendor device node.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Dialogs.ConfigManager
{
  public class DeviceFactory : IDeviceFactory
  {
    public IDevice Create()
    {
      return new Device();
    }

    public IDevice Create(IVendorDeviceNode node)
    {
      return new Device(node);
    }
  }
}
