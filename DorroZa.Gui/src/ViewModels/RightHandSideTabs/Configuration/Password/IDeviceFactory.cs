/*
 * Creates a password tab device for one vendor device node.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Password
{
    public interface IDeviceFactory
    {
        IDevice Create(IVendorDeviceNode vendorDeviceNode);
    }
}
