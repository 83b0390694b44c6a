using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.Management
{
    /// <summary>
    /// A scanned device with nothing to fix.
    /// </summary>
    public class NoVulnerabilitiesFoundResponse : ResponseBase
    {
        public NoVulnerabilitiesFoundResponse(IVendorDeviceNode device) : base(device)
        {
        }
    }
}
