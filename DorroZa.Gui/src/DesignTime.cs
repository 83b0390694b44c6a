using System;
using System.IO;
using System.Reflection;

namespace DorroZa.Gui
{
    /// <summary>
    /// Help for running inside the XAML designer, which loads shadow copies of the assemblies and
    /// hides exceptions thrown while it builds a view.
    /// </summary>
    public static class DesignTime
    {
        private const string VendorAssemblyName = "DorroZa.Vendor.dll";

        /// <summary>
        /// The folder the GUI assembly was built to, when the vendor assembly was built there too;
        /// otherwise null.
        /// </summary>
        public static string OutputBuildDirectory
        {
            get
            {
                try
                {
                    // CodeBase names the original file even when the loaded copy is a shadow copy.
                    var directory = Path.GetDirectoryName(new Uri(typeof(DesignTime).Assembly.CodeBase).LocalPath);
                    return directory != null && File.Exists(Path.Combine(directory, VendorAssemblyName)) ? directory : null;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Appends the message and the exception to DorroZa.DesignTime.log in the temporary folder.
        /// Logging never throws.
        /// </summary>
        public static void Log(string message, Exception exception)
        {
            try
            {
                File.AppendAllText(Path.Combine(Path.GetTempPath(), "DorroZa.DesignTime.log"),
                                   $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}{exception}{Environment.NewLine}");
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
