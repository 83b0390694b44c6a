/*
 * Describes a configuration file type by its extension and whether its content is text.
 */
namespace VendorBranding
{
    public interface IConfigurationFileFormat
    {
        string Extension { get; }
        bool IsTextFormat { get; }
    }
}
