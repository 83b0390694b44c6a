/*
 * Gives the vendor's extra project menu items as a tree of ProjectMenuItem values.
 */
namespace VendorBranding
{
    public interface IProjectMenuExtensions
    {
        ProjectMenuItem[] MenuItems { get; }
    }
}
