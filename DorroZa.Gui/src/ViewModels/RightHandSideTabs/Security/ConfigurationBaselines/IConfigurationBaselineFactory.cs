/*
 * Creates the baseline picker for a device, backed by the given backup service.
 */
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.Backup;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.ConfigurationBaselines
{
    public interface IConfigurationBaselineFactory
    {
        IConfigurationBaseline Create(IVendorDeviceNode device, IService backup);
    }
}
