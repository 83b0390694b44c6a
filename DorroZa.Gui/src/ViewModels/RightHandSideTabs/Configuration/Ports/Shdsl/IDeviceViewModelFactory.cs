/*
 * Builds an SHDSL device view model from a vendor device node and its SHDSL Status.
 */
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.Shdsl;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl
{
    public interface IDeviceViewModelFactory
    {
        IDeviceViewModel Create(IVendorDeviceNode deviceNode, Status status);
    }
}
