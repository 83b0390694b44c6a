/*
 * Hands the same log, file system service and device factory to every ConfigurationFile it creates
 * from a path. The three dependencies are checked for null once, here. The path is checked by the
 * ConfigurationFile constructor, which also reads the file, so each Create call does file I/O.
 */
using log4net;
using DorroZa.Common;
using System;

namespace DorroZa.Gui.ViewModels.Dialogs.ConfigManager
{
  public class ConfigurationFileFactory : IConfigurationFileFactory
  {
    private readonly ILog m_log;
    private readonly IFileSystemService m_fileSystemService;
    private readonly IDeviceFactory m_deviceFactory;

    public ConfigurationFileFactory(ILog log, IFileSystemService fileSystemService, IDeviceFactory deviceFactory)
    {
      if (log == null)
        throw new ArgumentNullException(nameof(log));

      if (fileSystemService == null)
        throw new ArgumentNullException(nameof(fileSystemService));

      if (deviceFactory == null)
        throw new ArgumentNullException(nameof(deviceFactory));

      m_log = log;
      m_fileSystemService = fileSystemService;
      m_deviceFactory = deviceFactory;
    }

    public IConfigurationFile Create(string fullPath)
    {
      return new ConfigurationFile(fullPath, m_log, m_fileSystemService, m_deviceFactory);
    }
  }
}
