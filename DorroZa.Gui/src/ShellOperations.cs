using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using DorroZa.Common;

namespace DorroZa.Gui
{
    /// <summary>
    /// Opens files with the program the shell associates with them, and asks the shell for the
    /// name of a file's type.
    /// </summary>
    public class ShellOperations : IShellOperations
    {
        private const uint FileAttributeNormal = 0x80;
        private const uint ShgfiTypeName = 0x400;
        private const uint ShgfiUseFileAttributes = 0x10;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct ShFileInfo
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref ShFileInfo psfi, uint cbFileInfo, uint uFlags);

        public void OpenFile(string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));

            using (Process.Start(new ProcessStartInfo(path) { UseShellExecute = true }))
            {
            }
        }

        /// <summary>
        /// The file need not exist: only its extension is looked up. Without a shell answer the
        /// description is the upper-case extension followed by " File", as Explorer shows it.
        /// </summary>
        public string GetFileTypeDescription(string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));

            try
            {
                var info = new ShFileInfo();
                if (SHGetFileInfo(path, FileAttributeNormal, ref info, (uint)Marshal.SizeOf(info), ShgfiTypeName | ShgfiUseFileAttributes) != IntPtr.Zero
                    && !string.IsNullOrEmpty(info.szTypeName))
                    return info.szTypeName;
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }

            var extension = Path.GetExtension(path).TrimStart('.');
            return extension.Length == 0 ? "File" : extension.ToUpperInvariant() + " File";
        }
    }
}
