/*
 * Creates the RSTP device view model for a given vendor device node.
 */
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.Stp;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Rstp
{
    public interface IDeviceViewModelFactory
    {
        IDeviceViewModel Create(IVendorDeviceNode node);
    }
}
