/*
 * Creates the CPU tab model for one vendor device node.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Cpu
{
    public interface IDeviceModelFactory
    {
        IDeviceModel Create(IVendorDeviceNode node);
    }
}
