/*
 * Vendor-specific application behaviour, currently only the default settings.
 */
namespace VendorBranding
{
    public interface IVendorApplicationLogic
    {
        IDefaultSettings DefaultSettings { get; }
    }
}
