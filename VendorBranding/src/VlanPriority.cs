/*
 * VLAN priority levels 0–7, plus an extra value for turning priority off.
 */
namespace VendorBranding
{
    public enum VlanPriority {
        /// <summary>
        /// Set to -1 so it lies outside the 0–7 range of the 3-bit 802.1p priority field.
        /// </summary>
        Disabled = -1,
        Lowest0 = 0,
        Prio1 = 1,
        Prio2 = 2,
        Prio3 = 3,
        Prio4 = 4,
        Prio5 = 5,
        Prio6 = 6,
        Highest7 = 7
    }
}
