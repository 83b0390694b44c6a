/*
 * Wraps a vendor device node in an SNMP device view model.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Snmp
{
    public interface IDeviceViewModelFactory
    {
        IDeviceViewModel Create(IVendorDeviceNode networkNode);
    }
}
