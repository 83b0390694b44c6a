/*
 * Returns a per-device view model built from a vendor device node, its FRNT Status and an
 * ITopology.
 */
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.Frnt;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt
{
    public interface IViewModelFactory
    {
        IDeviceViewModel Create(IVendorDeviceNode networkNode, Status status, ITopology topology);
    }
}
