using System.IO;

namespace DorroZa.Common
{
    /// <summary>
    /// Metadata and embedded resources of a single assembly.
    /// </summary>
    public interface IAssemblyQuery
    {
        string InformationalVersion { get; }
        string Company { get; }
        string Product { get; }
        string Copyright { get; }

        Stream GetManifestResourceStream(string resourceName);
    }
}
