/*
 * Creates the baseline entry shown for a vendor device node.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.ConfigurationBaselines
{
    public interface IDeviceBaselineFactory
    {
        IDeviceBaseline Create(IVendorDeviceNode device);
    }
}
