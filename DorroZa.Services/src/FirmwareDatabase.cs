using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GalaSoft.MvvmLight.Messaging;
using DorroZa.Common;
using DorroZa.DataAccess.Settings;

namespace DorroZa.Services
{
    /// <summary>
    /// Turns the files in the configured firmware folder into FirmwareFile entries. It keeps only
    /// .pkg, .img and .bin files and reads a version from each file name with the pattern for its
    /// extension. Results go out through GetImageListCompleted, not a return value.
    /// </summary>
    public class FirmwareDatabase : IFirmwareDatabase
    {
        /// <summary>
        /// Old image names pack the version into digits, for example xx4321.img.
        /// </summary>
        static readonly Regex s_imgRegex = new Regex(@"[a-z]{2}(?<version>[0-9]+)(?<modifier>-[a-z]+[0-9]+)?\.img",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Matches .bin names such as taldevik-mpc85xx-1.2.3-rc1.bin, where the version group takes
        /// the whole 1.2.3-rc1 text. The pattern has no anchors, so extra text before or after
        /// still matches.
        /// </summary>
        static readonly Regex s_corazonRegex =
            new Regex(@"taldevik-mpc85xx-(?<version>[0-9]+\.[0-9]+\.[0-9]+(-[a-z]+[0-9]+)?)\.bin",
                      RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        
        /// <summary>
        /// Matches .pkg names. As with the .bin pattern, any modifier such as -rc1 stays inside the
        /// version group.
        /// </summary>
        static readonly Regex s_pkgRegex =
            new Regex(@"TaldeVik-(?<version>[0-9]+\.[0-9]+\.[0-9]+(-[a-z]+[0-9]+)?)\.pkg",
                      RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        private readonly IFileSystemService m_fileSystemService;
        private readonly IAppSettings m_appSettings;
        
        /// <summary>
        /// Raised once for each GetImageListAsync call, including the scans that settings changes
        /// start with a null userState.
        /// </summary>
        public event EventHandler<GetImageListCompletedEventArgs> GetImageListCompleted;
        
        /// <summary>
        /// Reloads the image list whenever the settings change, since the firmware folder may have
        /// moved.
        /// </summary>
        public FirmwareDatabase(IFileSystemService fileSystemService, IAppSettings appSettings, IMessenger messenger)
        {
            if (fileSystemService == null) throw new ArgumentNullException("fileSystemService");
            if (appSettings == null) throw new ArgumentNullException("appSettings");
            if (messenger == null) throw new ArgumentNullException("messenger");

            m_fileSystemService = fileSystemService;
            m_appSettings = appSettings;

            // Every SettingsChangedMsg starts a new scan of its own. A scan that is already
            // running is not cancelled.
            messenger.Register<SettingsChangedMsg>(this, (action) => ReceiveMessage(action));
        }

        private void ReceiveMessage(SettingsChangedMsg action)
        {
            GetImageListAsync(null);
        }
        
        /// <summary>
        /// Scans the firmware folder on a background thread. The completed event is raised on the
        /// thread that called this method if it has a synchronization context.
        /// </summary>
        public void GetImageListAsync(object userState)
        {
            // Each call gets its own worker, so calls that overlap share no state beyond the
            // injected services.
            var worker = new BackgroundWorker();

            // ToList forces the folder walk and the version parsing to run on the worker thread.
            // An exception there then lands in e.Error instead of surfacing later wherever the
            // sequence is enumerated. A file with a matching extension but an unrecognised name is
            // still listed, with a null Version.
            worker.DoWork += (s, e) => { e.Result = (from fileName
                    in m_fileSystemService.EnumerateFiles(m_appSettings.FirmwareFolderPath, "*.*")
                                                where Path.GetExtension(fileName)?.Equals(".pkg", StringComparison.OrdinalIgnoreCase) == true ||
                                                      Path.GetExtension(fileName)?.Equals(".img", StringComparison.OrdinalIgnoreCase) == true ||
                                                      Path.GetExtension(fileName)?.Equals(".bin", StringComparison.OrdinalIgnoreCase) == true  
                                                select ToFirmware(fileName)).ToList(); };

            // If the scan throws, Result cannot be read here, so an empty list is reported
            // instead.
            worker.RunWorkerCompleted += (s, e) => RaiseGetImageListCompleted(new GetImageListCompletedEventArgs(e.Error != null ? Enumerable.Empty<FirmwareFile>() : e.Result as IEnumerable<FirmwareFile>, userState));

            worker.RunWorkerAsync();
        }

        private void RaiseGetImageListCompleted(GetImageListCompletedEventArgs args)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            var handler = GetImageListCompleted;

            if (handler != null)
            {
                handler(this, args);
            }
        }
        
        /// <summary>
        /// Name is the bare file name and Path is the full path as enumerated.
        /// </summary>
        private FirmwareFile ToFirmware(string filePath)
        {
            return new FirmwareFile(Path.GetFileName(filePath), filePath, FigureOutFirmwareVersion(filePath));
        }

        /// <summary>
        /// Returns null when the name gives no version, so callers must allow for
        /// FirmwareFile.Version being null.
        /// </summary>
        private Common.Version FigureOutFirmwareVersion(string firmwarePathName)
        {
            var filename = Path.GetFileName(firmwarePathName);

            if (filename == null)
                return null;

            // The scan only passes the three known extensions, so the default branch covers other
            // callers.
            switch (Path.GetExtension(filename).ToLower())
            {
                case ".pkg":
                    {
                        var match = s_pkgRegex.Match(filename);
                        if (!match.Success)
                        {
                            return null;
                        }
                        // The text inside the version group is handed to Version.Parse unchanged.
                        return Common.Version.Parse(match.Groups["version"].Value);
                    }
                case ".img":
                    {
                        var match = s_imgRegex.Match(filename);

                        if (match.Success)
                        {
                            // Another example: in xx43210.img the first digit is the major (4),
                            // the next two are the minor (32) and the rest is the patch (10),
                            // giving 4.32.10.
                            var version = match.Groups["version"].Value;
                            // At least 4 digits are needed: one major, two minor and one or more
                            // patch digits. Example: 4321 with modifier -rc1 becomes 4.32.1-rc1.
                            if (version.Length < 4)
                            {
                                // For example, xx432.img has only three digits and gets no
                                // version.
                                return null;
                            }
                            return
                                Common.Version.Parse(string.Format("{0}.{1}.{2}{3}", version.First(),
                                    new string(version.Skip(1).Take(2).ToArray()), new string(version.Skip(3).ToArray()),
                                    match.Groups["modifier"].Success ? match.Groups["modifier"].Value : ""));
                        }
                        return null;
                    }
                case ".bin":
                    {
                        var match = s_corazonRegex.Match(filename);

                        if (match.Success)
                        {
                            var version = match.Groups["version"].Value;
                            // Unlike .img names, the .bin version is already dotted, so it needs
                            // no reshaping.
                            return
                                Common.Version.Parse(version);
                        }
                        return null;
                    }
                default:
                    return null;
            }
        }

    }

    /// <summary>
    /// Equality uses name, path and version together, so files with the same name in different
    /// folders are different entries.
    /// </summary>
    public class FirmwareFile : IEquatable<FirmwareFile>
    {
        /// <summary>
        /// Name and path are required, but version may be null for names with no recognisable
        /// version.
        /// </summary>
        public FirmwareFile(string name, string path, Common.Version version)
        {
            if (name == null) throw new ArgumentNullException("name");
            if (path == null) throw new ArgumentNullException("path");

            Name = name;
            Version = version;
            Path = path;
        }

        public string Name { get; }

        public string Path { get; }

        public Common.Version Version { get; }

        public override string ToString()
        {
            return Name;
        }
        
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Comparing exact runtime types means an instance of a subclass never equals a plain
            // FirmwareFile, even when the fields match.
            if (obj.GetType() != GetType()) return false;

            return Equals((FirmwareFile)obj);
        }

        public bool Equals(FirmwareFile other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;

            // The static Equals call treats two null versions as equal, so two unversioned entries
            // with the same name and path compare equal.
            return string.Equals(Name, other.Name) && Equals(Version, other.Version) && string.Equals(Path, other.Path);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Version can be null when the file name has no recognisable version.
                return (((Name.GetHashCode() * 397) ^ (Version?.GetHashCode() ?? 0)) * 397) ^ Path.GetHashCode();
            }
        }
    }
}
