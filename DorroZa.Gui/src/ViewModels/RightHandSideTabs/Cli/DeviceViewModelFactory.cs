/*
 * Builds one command-line device view model per node; a null node makes that constructor throw.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Cli
{
    public class DeviceViewModelFactory : IDeviceViewModelFactory
    {
        public IDeviceViewModel Create(IVendorDeviceNode device)
        {
            return new DeviceViewModel(device);
        }
    }
}
