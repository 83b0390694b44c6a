/*
 * Reads the firmware version written in the first line of a configuration backup file. The file is
 * opened through the injected file system service, and only its first line is examined. An empty
 * file, or a first line without the expected header, gives null.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace DorroZa.Common
{
    public class ConfigurationBackupParser : IConfigurationBackupParser
    {
        /// <summary>
        /// Anchored at the start of the line. The version group takes every character after the v
        /// up to the first comma or the end of the line, so a matching header followed by v2.3.1,
        /// build 7 yields 2.3.1.
        /// </summary>
        private static readonly Regex s_versionLineRegex = new Regex(@"^# \\\\\/ Velnotix TaldeVik v(?<version>[^,]+)", RegexOptions.Singleline | RegexOptions.Compiled);

        private readonly IFileSystemService m_fileSystemService;


        public ConfigurationBackupParser(IFileSystemService fileSystemService)
        {
            if (fileSystemService is null)
            {
                throw new ArgumentNullException(nameof(fileSystemService));
            }

            m_fileSystemService = fileSystemService;
        }


        public Version GetFirmwareVersion(ConfigurationInfo configuration)
        {
            if (configuration is null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            // The reader is disposed on every return path.
            using (var stream = m_fileSystemService.NewStreamReader(configuration.File))
            {
                var firstLine = stream.ReadLine();
                if (firstLine is null)
                {
                    return null;
                }

                var match = s_versionLineRegex.Match(firstLine);
                if (!match.Success)
                {
                    return null;
                }

                // Text that is no valid version gives a Version whose IsValid is false.
                return Version.Parse(match.Groups["version"].Value);
            }
        }
    }
}
