using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.Management
{
    /// <summary>
    /// A device on which the chosen fixes were applied, telling which ones.
    /// </summary>
    public class ApplySuccessResponse : ResponseBase
    {
        public ApplySuccessResponse(IVendorDeviceNode device) : base(device)
        {
        }

        public bool PasswordReset { get; set; }
        public bool TelnetDisabled { get; set; }
        public bool HttpDisabled { get; set; }
        public bool IpConfigDisabled { get; set; }
        public bool SnmpV2WriteCommunityDisabled { get; set; }
    }
}
