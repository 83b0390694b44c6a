/*
 * Builds a device-list row view model from a device node.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.BottomTabs.DeviceList
{
    public interface IDeviceViewModelFactory
    {
        IDeviceViewModel Create(IDeviceNode node);
    }
}
