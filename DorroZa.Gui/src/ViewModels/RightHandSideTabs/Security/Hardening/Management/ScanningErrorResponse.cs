/*
 * Pairs a device with an error message fixed at construction, so no change notification is needed.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.Management
{
    public class ScanningErrorResponse : ResponseBase
    {
        public string ErrorMessage { get; }

        public ScanningErrorResponse(IVendorDeviceNode device, string errorMessage) : base(device)
        {
            this.ErrorMessage = errorMessage;
        }
    }
}
