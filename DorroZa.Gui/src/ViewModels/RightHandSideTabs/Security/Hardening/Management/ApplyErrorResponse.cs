/*
 * Wraps a device with an error message that can change after construction, raising a
 * property-changed notification only when the text actually differs.
 */
using System;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.Management
{
    public class ApplyErrorResponse : ResponseBase
    {
        private string errorMessage;
        public string ErrorMessage
        {
            set
            {
                // An ordinal comparison means that assigning identical text, or null over null,
                // returns without refreshing bindings.
                if (string.Equals(this.errorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.errorMessage = value;
                this.RaisePropertyChanged(nameof(this.ErrorMessage));
            }
            get { return this.errorMessage; }
        }
        public ApplyErrorResponse(IVendorDeviceNode device) : base(device)
        {
        }
    }
}
