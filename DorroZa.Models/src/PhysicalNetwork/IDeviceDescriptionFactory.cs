/*
 * Produces a vendor branding description for a physical device node.
 */
namespace DorroZa.Models.PhysicalNetwork
{
    public interface IDeviceDescriptionFactory
    {
        VendorBranding.IDeviceDescription Create(IDeviceNode deviceNode);
    }
}
