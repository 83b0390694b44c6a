/*
 * Zips a directory into an archive and extracts one back, with optional WinZip AES-128 password
 * protection through DotNetZip.
 */
using System;
using System.IO;
using Ionic.Zip;

namespace DorroZa.DataAccess.Projects.Service
{
    public class ZipService : IZipService
    {
        public void ArchiveDirectory(string directory, string archiveName, string password)
        {
            using (var wecArchive = new ZipFile())
            {
                // A null password produces an unencrypted archive; any non-null value, even an
                // empty one, turns encryption on.
                if (password != null)
                {
                    wecArchive.Encryption = EncryptionAlgorithm.WinZipAes128;
                    wecArchive.Password = password;
                }

                wecArchive.AddDirectory(directory);
                wecArchive.Save(archiveName);
            }
        }

        /// <summary>
        /// Extracts entry by entry, overwriting existing files, and checks each entry's target path
        /// before extracting it. If a bad entry is found, entries read before it are already on
        /// disk.
        /// </summary>
        public void ExtractArchive(string archiveName, string directory, string password)
        {
            using (var wecArchive = ZipFile.Read(archiveName))
            {
                // The trailing separator keeps the prefix test exact, so C:\tmp\abc2\x does not
                // pass as inside C:\tmp\abc.
                var baseDirectory = Path.GetFullPath(directory);
                if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                    baseDirectory += Path.DirectorySeparatorChar;

                foreach (var entry in wecArchive)
                {
                    EnsureEntryInsideDirectory(entry, baseDirectory);

                    if (password != null)
                        entry.ExtractWithPassword(directory, ExtractExistingFileAction.OverwriteSilently, password);
                    else
                        entry.Extract(directory, ExtractExistingFileAction.OverwriteSilently);
                }
            }
        }

        /// <summary>
        /// Resolves the entry name against the base directory and rejects results outside it;
        /// "../x.txt" resolves into the parent folder and throws IOException.
        /// </summary>
        private static void EnsureEntryInsideDirectory(ZipEntry entry, string baseDirectory)
        {
            var targetPath = Path.GetFullPath(Path.Combine(baseDirectory, entry.FileName));
            if (!targetPath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase))
                throw new IOException($"Archive entry '{entry.FileName}' lies outside the target directory.");
        }
    }
}
