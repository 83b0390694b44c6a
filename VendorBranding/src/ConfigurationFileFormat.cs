/*
 * A fixed pair of a file extension and a text-or-binary flag that implements
 * IConfigurationFileFormat.
 */
namespace VendorBranding
{
    public class ConfigurationFileFormat : IConfigurationFileFormat
    {
        public ConfigurationFileFormat(string extension, bool isTextFormat)
        {
            Extension = extension;
            IsTextFormat = isTextFormat;
        }

        public string Extension { get; }
        public bool IsTextFormat { get; }
    }
}
