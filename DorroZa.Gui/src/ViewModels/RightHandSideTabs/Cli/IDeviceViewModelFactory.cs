/*
 * Creates a CLI device view model for one vendor device node.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Cli
{
    public interface IDeviceViewModelFactory
    {
        IDeviceViewModel Create(IVendorDeviceNode device);
    }
}
