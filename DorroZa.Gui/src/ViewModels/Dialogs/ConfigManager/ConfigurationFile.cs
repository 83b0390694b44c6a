/*
 * Represents one saved configuration file on disk, built from its full path. The constructor
 * checks its arguments, creates a blank device through the factory and marks the file as orphaned.
 * It then reads the device Id from the parent folder name, turns the file name into a local-time
 * label and reads the file once to find its CLI format version. FullPath and the log must be set
 * before ParseCliVersion runs, because that method reads both.
 */
using log4net;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using System;
using System.Text.RegularExpressions;
using System.IO;

namespace DorroZa.Gui.ViewModels.Dialogs.ConfigManager
{
  public class ConfigurationFile : IConfigurationFile
  {
    private static readonly Regex s_cliFormatRegex = new Regex(@"CLI Format v(?<version>[\d\.]+)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);
    private readonly ILog m_log;

    public ConfigurationFile(string fullPath, ILog log, IFileSystemService fileSystemService, IDeviceFactory deviceFactory)
    {
      if (fullPath == null)
        throw new ArgumentNullException(nameof(fullPath));

      if (log == null)
        throw new ArgumentNullException(nameof(log));

      if (fileSystemService == null)
        throw new ArgumentNullException(nameof(fileSystemService));

      if (deviceFactory == null)
        throw new ArgumentNullException(nameof(deviceFactory));

      m_log = log;
      Device = deviceFactory.Create();
      IsOrphan = true;

      FullPath = fullPath;

      var name = Path.GetFileName(Path.GetDirectoryName(fullPath));
      if (name != null)
      {
        // Guid.Parse throws FormatException when the folder name is not a Guid, so the constructor
        // fails for a file whose folder is not named by a Guid.
        Device.Id = Guid.Parse(name);
      }

      File = GetLabel(Path.GetFileName(fullPath));
      CliVersion = ParseCliVersion(fileSystemService);
    }

    public string FullPath { get; }

    public string File { get; }

    public IDevice Device { get; }

    public bool IsOrphan { get; set; }

    public string CliVersion { get; }

    private string GetLabel(string file)
    {
      var nameWithoutExtension = Path.GetFileNameWithoutExtension(file);
      // The time parts of the name use underscores, so "10_30_00" becomes "10:30:00" before
      // parsing; a name that still fails to parse gives an empty label.
      var sUniversalTime = nameWithoutExtension.Replace('_', ':');

      if (!DateTime.TryParse(sUniversalTime, out DateTime timestamp))
        return "";

      timestamp = timestamp.ToLocalTime();
      var result = timestamp.ToString("yyyy-MM-dd HH:mm:ss");

      return result;
    }

    private string ParseCliVersion(IFileSystemService fileSystemService)
    {
      try
      {
        var lines = fileSystemService.ReadAllLines(FullPath);
        foreach (var line in lines)
        {
          // The first matching line wins. A read error is logged and, like a file with no match,
          // yields an empty version.
          var match = s_cliFormatRegex.Match(line);
          if (match.Success)
            return match.Groups["version"].Value;
        }
      }
      catch (Exception ex)
      {
        m_log.Error(nameof(ParseCliVersion), ex);
      }

      return "";
    }
  }
}
