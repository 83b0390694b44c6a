/*
 * Backs the application settings dialog. The constructor creates three child view models from
 * factories: global settings, advanced settings, and project settings seeded from the stored
 * default project settings. These children hold the user's edits. Apply copies the edits into the
 * shared IAppSettings object, rebuilds the default project settings through the factory, saves,
 * broadcasts SettingsChangedMsg and closes the dialog.
 */
using System;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using DorroZa.Common;
using DorroZa.DataAccess.Settings;
using DorroZa.Gui.ViewModels.Dialogs.ProjectSettings;

namespace DorroZa.Gui.ViewModels.Dialogs.ApplicationSettings
{
    public class DialogViewModel : DialogViewModelBase, IDialogViewModel
    {
        private readonly IAppSettings m_settings;
        private readonly IAppSettingsService m_appSettingsService;
        private readonly IMessenger m_messenger;
        private readonly IProjectSettingsFactory m_projectSettingsFactory;

        public DialogViewModel(
            IAppSettings settings, 
            IAppSettingsService appSettingsService, 
            IMessenger messenger,
            IFileSystemService fileSystemService,
            IViewModelFactory projectSettingsViewModelFactory, 
            IAdvancedSettingsViewModelFactory advancedSettingsViewModelFactory,
            IGlobalSettingsViewModelFactory globalSettingsViewModelFactory,
            IProjectSettingsFactory projectSettingsFactory)
        {
            if (settings == null) throw new ArgumentNullException("settings");
            if (appSettingsService == null) throw new ArgumentNullException("appSettingsService");
            if (messenger == null) throw new ArgumentNullException("messenger");
            if (fileSystemService == null) throw new ArgumentNullException("fileSystemService");

            if (projectSettingsViewModelFactory == null) throw new ArgumentNullException("projectSettingsViewModelFactory");
            if (advancedSettingsViewModelFactory == null) throw new ArgumentNullException("advancedSettingsViewModelFactory");
            if (globalSettingsViewModelFactory == null) throw new ArgumentNullException("globalSettingsViewModelFactory");

            if (projectSettingsFactory == null) throw new ArgumentNullException("projectSettingsFactory");

            m_settings = settings;
            m_appSettingsService = appSettingsService;
            // The children read current settings when created, and m_settings changes only in
            // DoApplySettings. Closing without Apply therefore leaves the stored settings
            // untouched.
            GlobalSettingsViewModel = globalSettingsViewModelFactory.Create();
            DefaultProjectViewModel = projectSettingsViewModelFactory.Create(m_settings.DefaultProjectSettings);
            AdvancedSettingsViewModel = advancedSettingsViewModelFactory.Create();
            m_messenger = messenger;
            m_projectSettingsFactory = projectSettingsFactory;
        }

        public ICommand Apply
        {
            // A new RelayCommand is created on every read of the property.
            get { return new RelayCommand(DoApplySettings); }
        }

        public ProjectSettings.IViewModel DefaultProjectViewModel { get; private set; }

        public IGlobalSettingsViewModel GlobalSettingsViewModel { get; private set; }

        public IAdvancedSettingsViewModel AdvancedSettingsViewModel { get; private set; }

        /// <summary>
        /// Writes straight into m_settings before saving. If Save throws, the in-memory settings
        /// already hold the new values, while the message is not sent and the dialog stays open.
        /// </summary>
        private void DoApplySettings()
        {
            m_settings.FirmwareFolderPath = GlobalSettingsViewModel.FirmwareFolder;
            m_settings.ExternalEditor = GlobalSettingsViewModel.ExternalEditor;
            m_settings.LayoutAlgorithmType = AdvancedSettingsViewModel.LayoutAlgorithmType;
            m_settings.DeviceRenderingMode = AdvancedSettingsViewModel.DeviceRenderingMode;
            m_settings.SshClientType = GlobalSettingsViewModel.SshClientType;
            m_settings.SshClientPath = GlobalSettingsViewModel.SshClientPath;
            m_settings.SshClientParams = GlobalSettingsViewModel.SshClientParams;
            // When the external diff viewer is switched off, an empty string is stored whatever
            // path the text box holds. GlobalSettingsViewModel derives UseExternalDiffviewer from
            // a non-empty path, so the option reappears off next time.
            m_settings.ExternalDiffviewer = GlobalSettingsViewModel.UseExternalDiffviewer
                ? GlobalSettingsViewModel.ExternalDiffviewer
                : "";
            m_settings.ShowUserInterfaceForAdvancedUsers = GlobalSettingsViewModel.ShowUserInterfaceForAdvancedUsers;

            // Replaces the default project settings with a new object built from the view model,
            // converting units here. For example, a ScheduledBackupInterval of 7 becomes a 7-day
            // TimeSpan, and a stabilization time of 5 becomes 5 minutes.
            m_settings.DefaultProjectSettings = m_projectSettingsFactory.Create(
                DefaultProjectViewModel.SnmpReadCommunity,
                DefaultProjectViewModel.AutoUpdateSNMP,
                DefaultProjectViewModel.ScheduledBackupStartTime,
                TimeSpan.FromDays(DefaultProjectViewModel.ScheduledBackupInterval),
                DefaultProjectViewModel.ScheduledBackupEnabled,
                new FirmwareUpgradeSettings(
                    DefaultProjectViewModel.FirmwareUpgradeRetryCount,
                    TimeSpan
                        .FromMinutes(DefaultProjectViewModel
                            .FirmwareUpgradeNetworkStabilizationTimeInMinutes)),
                DefaultProjectViewModel.ShowHostnameAndLocation,
                DefaultProjectViewModel.SnmpAutoRefreshInterval,
                new AlarmMonitoringSettings
                {
                    Enabled = DefaultProjectViewModel.AlarmMonitoringEnabled,
                    ShouldCombineLinkAndFrntDownAlarms = DefaultProjectViewModel.ShouldCombineLinkAndFrntDownAlarms,
                    CacheExpirationTime = DefaultProjectViewModel.AlarmCacheExpirationTime,
                    EventLogging = new AlarmMonitoringSettings.EventLoggingSettings
                    {
                        Enabled = DefaultProjectViewModel.EventLoggingEnabled,
                        ExportDirectoryPath = DefaultProjectViewModel.EventExportDirectoryPath,
                        LinesPerCsvFile = DefaultProjectViewModel.EventLinesPerCsvFile
                    }
                },
                DefaultProjectViewModel.AutoDiscoverUnits,
                new SyslogSettings
                {
                    IsEnabled = DefaultProjectViewModel.EnableSyslogServer,
                    LineRetainCount = DefaultProjectViewModel.SyslogLineRetainCount
                });

            // The order is save, then notify, then close, so receivers of SettingsChangedMsg run
            // after the settings are persisted.
            m_appSettingsService.Save(m_settings);
            m_messenger.Send(new SettingsChangedMsg());
            CloseDialog.Execute(null);
        }
    }
}
