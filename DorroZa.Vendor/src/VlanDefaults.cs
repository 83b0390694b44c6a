/*
 * Default VLAN settings: IGMP snooping enabled and VLAN priority disabled.
 */
using VendorBranding;

namespace DorroZa.Vendor
{
    public class VlanDefaults : IVlanDefaults
    {
        public bool IgmpSnoopingEnabled => true;
        public VlanPriority Priority => VlanPriority.Disabled;
    }
}
