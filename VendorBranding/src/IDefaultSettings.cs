/*
 * Gives access to the vendor's default VLAN settings.
 */
namespace VendorBranding
{
    public interface IDefaultSettings
    {
        IVlanDefaults Vlan { get; }
    }
}
