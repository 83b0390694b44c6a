/*
 * Lets a vendor add optional extras to the host application, currently project menu entries.
 */
namespace VendorBranding
{
    public interface IExtensions
    {
        IProjectMenuExtensions ProjectMenuExtensions { get; }
    }
}
