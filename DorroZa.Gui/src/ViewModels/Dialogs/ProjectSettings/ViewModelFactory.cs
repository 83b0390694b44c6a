/*
 * Builds the project settings view model and hands it the file system and dialog services, which
 * are checked once here. When the backup schedule is disabled, the settings passed on are a fresh
 * copy whose backup start time is the current time. Otherwise the given settings go through
 * unchanged.
 */
namespace DorroZa.Gui.ViewModels.Dialogs.ProjectSettings
{
  using Common = DorroZa.Common;

  public class ViewModelFactory : IViewModelFactory
  {
    private readonly Common.IFileSystemService m_fileSystemService;
    private readonly IDialogService m_dialogService;

    public ViewModelFactory(Common.IFileSystemService fileSystemService, IDialogService dialogService)
    {
      if (fileSystemService == null)
        throw new System.ArgumentNullException(nameof(fileSystemService));

      if (dialogService == null)
        throw new System.ArgumentNullException(nameof(dialogService));

      m_fileSystemService = fileSystemService;
      m_dialogService = dialogService;
    }

    public IViewModel Create(Common.IProjectSettings projectSettings)
    {
      var settings = projectSettings;

      //when backups are disabled, start the backup schedule
      //from the current time upon opening the dialog
      if (!settings.BackupSchedule.Enabled)
      {
        // Every other value, including the Enabled flag that is still false, is copied through by
        // position, so the argument order must follow the ProjectSettings constructor exactly. The
        // caller's settings object itself is not modified.
        settings = new Common.ProjectSettings(
          settings.SnmpReadCommunity,
          settings.AutoUpdateSNMP,
          System.DateTime.Now,
          settings.BackupSchedule.Periodicity,
          settings.BackupSchedule.Enabled,
          settings.FirmwareUpgradeSettings,
          settings.ShowHostnameAndLocation,
          settings.SnmpAutoRefreshInterval,
          settings.AlarmMonitoring,
          settings.AutoDiscoverUnits,
          settings.SyslogSettings);
      }

      return new ViewModel(settings, m_fileSystemService, m_dialogService);
    }
  }
}
