/*
 * Three-way reachability of a device; Unknown is the zero value and so the default.
 */
namespace DorroZa.Models.PhysicalNetwork
{
    public enum AccessibilityState
    {
        Unknown,

        Accessible,

        Inaccessible
    }
}
