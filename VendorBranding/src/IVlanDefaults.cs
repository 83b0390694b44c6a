/*
 * Default VLAN behaviour: whether IGMP snooping is on and which priority to use.
 */
namespace VendorBranding
{
    public interface IVlanDefaults
    {
        bool IgmpSnoopingEnabled { get; }
        VlanPriority Priority { get; }
    }
}
