/*
 * Builds one editable row view model per device node; a null node throws in the DeviceViewModel
 * constructor.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Dialogs.DeviceAccess
{
  public class DeviceViewModelFactory : IDeviceViewModelFactory
  {
    public IDeviceViewModel Create(IDeviceNode node)
    {
      return new DeviceViewModel(node);
    }
  }
}
