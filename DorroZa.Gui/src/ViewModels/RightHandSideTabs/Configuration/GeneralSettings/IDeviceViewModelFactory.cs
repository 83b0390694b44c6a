/*
 * Creates the general settings view model for one vendor device node.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings
{
    public interface IDeviceViewModelFactory
    {
        IDeviceViewModel Create(IVendorDeviceNode networkNode);
    }
}
