/*
 * Keeps device configuration backups as files in each device's backup directory, named by the UTC
 * time they were taken. Backup pulls the running configuration through the config service, may
 * append "#>>>" stamp lines, and writes a new timestamped file. Restore and Replace read such a
 * file and push it back through the same service, blocking until it finishes. Enumerate, Copy,
 * Import, Export and the delete methods work only on files through the file system service.
 * AreDifferent and GetBackupFileContents pick text or binary handling from the device model's
 * config file format, and in text mode they ignore the stamp lines that Backup writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using VendorBranding;
using DorroZa.Common;
using DorroZa.DataAccess.Settings;
using IConfigService = DorroZa.Services.Config.IService;

namespace DorroZa.Services.Backup
{
    public class Service : IService
    {
        private readonly IAppSettings m_appSettings;
        private readonly IFileSystemService m_fileSystemService;
        private readonly IVendor m_vendor;
        private readonly IProcessStarter m_processStarter;
        private readonly ILog m_log;
        private readonly ITimeProvider m_timeProvider;
        private readonly IConfigService m_configService;

        /// <summary>
        /// Each dependency is required; a null one throws ArgumentNullException naming that
        /// parameter, before any field is set.
        /// </summary>
        public Service(IAppSettings appSettings, IFileSystemService fileSystemService, IVendor vendor,
            IProcessStarter processStarter, ILog log, ITimeProvider timeProvider, IConfigService configService)
        {
            if (appSettings == null)
            {
                throw new ArgumentNullException("appSettings");
            }
            if (fileSystemService == null)
            {
                throw new ArgumentNullException("fileSystemService");
            }
            if (vendor == null)
            {
                throw new ArgumentNullException("vendor");
            }
            if (processStarter == null)
            {
                throw new ArgumentNullException("processStarter");
            }
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }
            if (timeProvider == null)
            {
                throw new ArgumentNullException("timeProvider");
            }
            if (configService == null)
            {
                throw new ArgumentNullException("configService");
            }
            m_appSettings = appSettings;
            m_fileSystemService = fileSystemService;
            m_vendor = vendor;
            m_processStarter = processStarter;
            m_log = log;
            m_timeProvider = timeProvider;
            m_configService = configService;
        }

        /// <summary>
        /// Both files are read in full; the device model decides whether they are compared line by
        /// line or byte by byte.
        /// </summary>
        public bool AreDifferent(IDeviceReference deviceReference, ConfigurationInfo config1, ConfigurationInfo config2)
        {
            if (m_vendor.Devices.GetConfigFileFormat(deviceReference.Model).IsTextFormat)
            {
                return AreTextFilesDifferent(config1.File, config2.File);
            }
            return AreBinaryFilesDifferent(config1.File, config2.File);
        }

        /// <summary>
        /// The length check comes first because Zip stops at the shorter array, so bytes 1,2
        /// against 1,2,3 would otherwise compare as equal.
        /// </summary>
        private bool AreBinaryFilesDifferent(string config1File, string config2File)
        {
            byte[] config1Data = m_fileSystemService.ReadAllBytes(config1File);
            byte[] config2Data = m_fileSystemService.ReadAllBytes(config2File);

            return (config1Data.Length != config2Data.Length) || config1Data.Zip(config2Data, (b1, b2) =>
                {
                    return b1 == b2;
                }).Any(b => !b);
        }

        /// <summary>
        /// Works on sets of lines, so a pure reordering of lines, or a change in how often a line
        /// repeats, does not count as a difference. Stamp lines starting with "#&gt;&gt;&gt;" are
        /// skipped on both sides, so two backups that differ only in saved date, MAC or IP are
        /// equal.
        /// </summary>
        private bool AreTextFilesDifferent(string prev, string next)
        {
            string[] list1 = m_fileSystemService.ReadAllLines(prev);
            string[] list2 = m_fileSystemService.ReadAllLines(next);

            IEnumerable<string> removedInList2 = list1.Except(list2);
            IEnumerable<string> addedInList2 = list2.Except(list1);

            return removedInList2.Any(line => !IsDorroZaStampLine(line))
                   || addedInList2.Any(line => !IsDorroZaStampLine(line));
        }

        /// <summary>
        /// Reverses GenerateBackupFileName: underscores go back to colons so the timestamp parses,
        /// and the result is shown in local time. A name that does not parse, such as an imported
        /// file's own name, yields a null label.
        /// </summary>
        private string GetLabel(string file)
        {
            DateTime dt;
            string fileName = Path.GetFileNameWithoutExtension(file);
            if ((fileName != null) && DateTime.TryParse(fileName.Replace('_', ':'), out dt))
            {
                return dt.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
            }
            return null;
        }
        
        /// <summary>
        /// Collects files for every known config file format extension and sorts the paths
        /// descending; because names are sortable UTC timestamps in one directory, the newest
        /// backup comes first. ToList runs the lazy query inside the try, so a missing directory,
        /// or an empty format list that makes the unseeded Aggregate throw, is logged and turns
        /// into an empty result.
        /// </summary>
        public IEnumerable<ConfigurationInfo> Enumerate(IDeviceReference deviceReference)
        {
            var path = deviceReference.BackupDirectory;
            try
            {
                return m_vendor.Devices.ConfigFileFormats.Select(cf => this.m_fileSystemService.EnumerateFiles(path, $"*.{cf.Extension}")).Aggregate((prev, curr) =>
                {
                    return prev.Concat(curr);
                }).OrderByDescending((s) => s).Select(file => new ConfigurationInfo() { File = file, Label = GetLabel(file) }).ToList();
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("Failed to enumerate configuration files for {0}: {1}", deviceReference.Id, ex);
                return new ConfigurationInfo[] { };
            }
        }

        /// <summary>
        /// The stamp is added only for a vendor device whose firmware version is known, is not a
        /// special test version and does not fulfil Version51; a null firmware version skips it.
        /// The stamp lines all begin with "#&gt;&gt;&gt;", which is what IsDorroZaStampLine later
        /// filters on.
        /// </summary>
        public async Task<ConfigurationInfo> Backup(IDeviceReference deviceReference, CancellationToken cancellationToken)
        {
            var data = await m_configService.GetRunningConfigurationAsync(deviceReference, cancellationToken);

            if ((m_vendor.Devices.IsVendorDevice(deviceReference.Model))
                && ((deviceReference.FirmwareVersion != null) && !deviceReference.FirmwareVersion.IsSpecialTestVersion)
                && (!deviceReference.FirmwareVersion.Fullfills(DorroZa.Common.Version.Version51))
               )
            {
                var text = Encoding.UTF8.GetString(data);
                text += "\n"
                        + string.Format("#>>>Saved by {0}\n", m_vendor.ProductName)
                        + string.Format("#>>>DATE: {0}\n", m_timeProvider.Now)
                        + string.Format("#>>>MAC: {0}\n", GetBaseMac(deviceReference))
                        + string.Format("#>>>IP: {0}", deviceReference.IpAddress);
                data = Encoding.UTF8.GetBytes(text);
            }

            var configFileFormat = m_vendor.Devices.GetConfigFileFormat(deviceReference.Model);
            var directory = deviceReference.BackupDirectory;
            var filename = GenerateBackupFileName(configFileFormat.Extension);
            var fullPath = Path.Combine(directory, filename);

            // Creating the directory first lets the first backup of a new device succeed.
            m_fileSystemService.CreateDirectory(directory);
            m_fileSystemService.WriteAllBytes(fullPath, data);
            return new ConfigurationInfo
            {
                Label = GetLabel(fullPath),
                File = fullPath
            };
        }

        /// <summary>
        /// Returns null when the chassis id is absent or not a MAC address; string.Format then
        /// writes an empty value on the MAC stamp line.
        /// </summary>
        private MacAddress GetBaseMac(IDeviceReference deviceReference)
        {
            if ((deviceReference.ChassisId == null) || (deviceReference.ChassisId.Type != LldpChassisIdType.MacAddress))
            {
                return null;
            }
            return new MacAddress(deviceReference.ChassisId.Value);
        }

        /// <summary>
        /// The UTC time uses underscores in place of colons, which GetLabel turns back; a leading
        /// dot on the extension is trimmed so "cfg" and ".cfg" both give a single dot before it.
        /// </summary>
        private string GenerateBackupFileName(string extension)
        {
            return m_timeProvider.UtcNow.ToString("yyyy-MM-ddTHH_mm_ssZ") + "." + extension.TrimStart('.');
        }

        /// <summary>
        /// A null config or an empty file path fails without contacting the device. The async call
        /// is waited on synchronously, so any exception, including one wrapped in an
        /// AggregateException, ends in the catch and becomes Failed.
        /// </summary>
        public ResultCodes Restore(IDeviceReference deviceReference, ConfigurationInfo config)
        {
            if (String.IsNullOrEmpty(config?.File))
            {
                return ResultCodes.Failed;
            }

            try
            {
                m_configService.SetRunningConfigurationAsync(deviceReference, m_fileSystemService.ReadAllBytes(config.File), CancellationToken.None).Wait();
            }
            catch (Exception ex)
            {
                // Falls back to the exception itself when unpacking gives null.
                m_log.Debug($"Error setting configuration: {ex.UnpackSingleAggregated() ?? ex}");
                return ResultCodes.Failed;
            }
            
            return ResultCodes.Success;
        }

        /// <summary>
        /// Every file in the source backup's directory is copied into the target's backup directory
        /// before the configuration is pushed. The copy sits outside the try, so its errors
        /// propagate, and it stays in place when the push fails.
        /// </summary>
        public ResultCodes Replace(IDeviceReference targetDeviceReference, ConfigurationInfo config)
        {
            if (String.IsNullOrEmpty(config?.File))
            {
                return ResultCodes.Failed;
            }

            string directory = targetDeviceReference.BackupDirectory;
            m_fileSystemService.CreateDirectory(directory);
            m_fileSystemService.CopyFiles(Path.GetDirectoryName(config.File), directory, "*.*");

            try
            {
                m_configService.SetRunningConfigurationAsync(targetDeviceReference,
                    m_fileSystemService.ReadAllBytes(config.File), CancellationToken.None).Wait();
            }
            catch (Exception ex)
            {
                m_log.Debug($"Error setting configuration during replace: {ex.UnpackSingleAggregated() ?? ex}");
                return ResultCodes.Failed;
            }

            return ResultCodes.Success;
        }

        /// <summary>
        /// A null config or empty path is ignored rather than reported.
        /// </summary>
        public void Delete(ConfigurationInfo config)
        {
            if (String.IsNullOrEmpty(config?.File))
            {
                return;
            }
            m_fileSystemService.DeleteFile(config.File);
        }

        /// <summary>
        /// Removes the device's whole backup directory, recursively; a missing directory is left
        /// alone.
        /// </summary>
        public void DeleteAll(IDeviceReference deviceReference)
        {
            string directory = deviceReference.BackupDirectory;
            if (m_fileSystemService.DirectoryExists(directory))
            {
                m_fileSystemService.DeleteDirectory(directory, true);
            }
        }

        /// <summary>
        /// Keeps the source file name, so the copy keeps its timestamp and label; an existing file
        /// of the same name is overwritten. A null file path returns without doing anything.
        /// </summary>
        public void Copy(IDeviceReference targetDeviceReference, ConfigurationInfo config)
        {
            string targetDirectory = targetDeviceReference.BackupDirectory;
            string sourceFile = config.File;
            if (sourceFile == null)
            {
                return;
            }
            string targetFile = Path.Combine(targetDirectory, Path.GetFileName(sourceFile));

            if (!m_fileSystemService.DirectoryExists(targetDirectory))
            {
                m_fileSystemService.CreateDirectory(targetDirectory);
            }
            m_fileSystemService.Copy(sourceFile, targetFile, true);
        }

        public void Edit(ConfigurationInfo config)
        {
            // The path is wrapped in quotes so a path with spaces reaches the editor as one
            // argument.
            m_processStarter.Start(m_appSettings.ExternalEditor, "\"" + config.File + "\"", false, false, false, null);
        }

        public void Export(ConfigurationInfo config, string path)
        {
            // Overwrites any existing file at the target path.
            m_fileSystemService.Copy(config.File, path, true);
        }

        public void Import(IDeviceReference deviceReference, string path)
        {
            string directory = deviceReference.BackupDirectory;
            if (!m_fileSystemService.DirectoryExists(directory))
            {
                m_fileSystemService.CreateDirectory(directory);
            }
            // The imported file keeps its name only if that name already has the backup timestamp
            // pattern; otherwise it is renamed to the current UTC time with its own extension.
            m_fileSystemService.Copy(path, Path.Combine(directory, GenerateBackupFileName(Path.GetFileName(path), Path.GetExtension(path))), true);
        }

        /// <summary>
        /// The name must match the timestamp pattern exactly under the invariant culture to be
        /// kept; for example, an arbitrary name with a .txt extension becomes a fresh timestamp
        /// followed by ".txt".
        /// </summary>
        private string GenerateBackupFileName(string suggestedName, string extension)
        {
            DateTime dateField;
            if (!DateTime.TryParseExact(Path.GetFileNameWithoutExtension(suggestedName), "yyyy-MM-ddTHH_mm_ssZ", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dateField))
            {
                return m_timeProvider.UtcNow.ToString("yyyy-MM-ddTHH_mm_ssZ") + "." + extension.TrimStart('.');
            }
            return suggestedName;
        }

        /// <summary>
        /// For text formats the result always uses CRLF line breaks with no trailing break, and has
        /// no stamp lines; binary files are returned byte for byte.
        /// </summary>
        public byte[] GetBackupFileContents(IDeviceReference deviceReference, ConfigurationInfo config)
        {
            if (m_vendor.Devices.GetConfigFileFormat(deviceReference.Model).IsTextFormat)
            {
                string[] lines = m_fileSystemService.ReadAllLines(config.File);
                // Remove DorroZa stamp lines and join with <CRLF>
                return Encoding.UTF8.GetBytes(string.Join("\r\n", lines.Where(l => !IsDorroZaStampLine(l))));
            }
            return m_fileSystemService.ReadAllBytes(config.File);
        }

        /// <summary>
        /// The "#&gt;&gt;&gt;" prefix matches the stamp lines that Backup appends.
        /// </summary>
        private bool IsDorroZaStampLine(string line)
        {
            return line.StartsWith("#>>>");
        }
    }
}
