/*
 * Holds an editable, bindable copy of project settings for the settings dialog. The constructor
 * copies each value out of the given settings object into a change-notifying property. Along the
 * way it converts durations into the whole-number units the form edits, and derives the SNMP
 * auto-refresh checkbox from whether the stored interval is positive. The dialog view model reads
 * these properties back when the user applies. The file-system and dialog services are used only
 * by the browse command, which lets the user pick the event export folder.
 */
using System;
using GalaSoft.MvvmLight.CommandWpf;
using DorroZa.Common;
using ICommand = System.Windows.Input.ICommand;

namespace DorroZa.Gui.ViewModels.Dialogs.ProjectSettings
{
    public class ViewModel : WeViewModelBase, IViewModel
    {
        /// <summary>
        /// Checked by the browse command to decide which folder the picker opens in.
        /// </summary>
        private readonly IFileSystemService m_fileSystemService;
        private readonly IDialogService m_dialogService;
        /// <summary>
        /// Backing fields for the properties below; each setter compares against its field and
        /// raises PropertyChanged only when the value actually changes.
        /// </summary>
        private string m_communityRead;
        private bool m_autoUpdateSNMP;
        private bool m_scheduledBackupEnabled;
        private DateTime m_scheduledBackupStartTime;
        /// <summary>
        /// Backup period in whole days, as edited in the form.
        /// </summary>
        private int m_scheduledBackupInterval;
        private int m_firmwareUpgradeRetryCount;
        /// <summary>
        /// Network stabilization time in whole minutes, as edited in the form.
        /// </summary>
        private int m_firmwareUpgradeNetworkStabilizationTimeInMinutes;
        private bool m_showHostnameAndLocation;
        private bool m_snmpAutoRefreshEnabled;
        /// <summary>
        /// Kept even while auto refresh is unchecked, so re-checking the box restores the previous
        /// number during the same dialog session.
        /// </summary>
        private decimal m_snmpAutoRefreshInterval;
        private bool m_alarmMonitoringEnabled;
        private bool m_shouldCombineLinkAndFrntDownAlarms;
        private bool m_eventLoggingEnabled;
        private string m_eventExportDirectoryPath;
        private TimeSpan m_alarmCacheExpirationTime;
        private bool m_enableSyslogServer;
        private int m_syslogLineRetainCount;
        private int m_eventLinesPerCsvFile;
        private bool m_autoDiscoverUnits;

        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="projectSettings"/> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="fileSystemService"/> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="dialogService"/> is <c>null</c>.</para>
        /// </exception>
        public ViewModel(IProjectSettings projectSettings, IFileSystemService fileSystemService, IDialogService dialogService)
        {
            if (projectSettings == null) throw new ArgumentNullException(nameof(projectSettings));
            if (fileSystemService == null) throw new ArgumentNullException(nameof(fileSystemService));
            if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));

            m_fileSystemService = fileSystemService;
            m_dialogService = dialogService;

            // Each assignment goes through its property setter rather than the field, so the same
            // change-detection and notification path is used as for user edits.
            SnmpReadCommunity = projectSettings.SnmpReadCommunity;
            AutoUpdateSNMP = projectSettings.AutoUpdateSNMP;
            ScheduledBackupStartTime = projectSettings.BackupSchedule.StartTime;
            // Only the Days component of the period is taken, so hours and minutes are dropped: a
            // 36-hour period shows as 1 and is saved back as one day.
            ScheduledBackupInterval = projectSettings.BackupSchedule.Periodicity.Days;
            ScheduledBackupEnabled = projectSettings.BackupSchedule.Enabled;
            FirmwareUpgradeRetryCount = projectSettings.FirmwareUpgradeSettings.RetryCount;
            // The cast truncates toward zero: a 90-second stabilization time shows as 1 and is
            // saved back as one minute.
            FirmwareUpgradeNetworkStabilizationTimeInMinutes = (int)projectSettings.FirmwareUpgradeSettings.NetworkStabilizationTime.TotalMinutes;
            ShowHostnameAndLocation = projectSettings.ShowHostnameAndLocation;
            // The interval must be assigned before the enabled flag, because the next line derives
            // the flag from it.
            SnmpAutoRefreshInterval = projectSettings.SnmpAutoRefreshInterval;
            // A stored 0 leaves the box cleared while a stored 30 checks it and shows 30; this
            // pairs with Apply saving 0 for an unchecked box.
            SnmpAutoRefreshEnabled = SnmpAutoRefreshInterval > 0;
            AlarmMonitoringEnabled = projectSettings.AlarmMonitoring.Enabled;
            ShouldCombineLinkAndFrntDownAlarms = projectSettings.AlarmMonitoring.ShouldCombineLinkAndFrntDownAlarms;
            EventLoggingEnabled = projectSettings.AlarmMonitoring.EventLogging.Enabled;
            EventLinesPerCsvFile = projectSettings.AlarmMonitoring.EventLogging.LinesPerCsvFile;
            EventExportDirectoryPath = projectSettings.AlarmMonitoring.EventLogging.ExportDirectoryPath;
            AlarmCacheExpirationTime = projectSettings.AlarmMonitoring.CacheExpirationTime;
            AutoDiscoverUnits = projectSettings.AutoDiscoverUnits;
            EnableSyslogServer = projectSettings.SyslogSettings.IsEnabled;
            SyslogLineRetainCount = projectSettings.SyslogSettings.LineRetainCount;
        }

        /// <summary>
        /// Constant true, independent of the property values below.
        /// </summary>
        public bool IsModified => true;

        public string SnmpReadCommunity
        {
            get { return m_communityRead; }
            set
            {
                // Ordinal comparison, so an edit that differs only in letter case still counts as
                // a change and is raised.
                if (String.Equals(m_communityRead, value, StringComparison.Ordinal))
                    return;
                
                m_communityRead = value;
                RaisePropertyChanged(nameof(SnmpReadCommunity));
            }
        }

        public bool AutoUpdateSNMP
        {
            get { return m_autoUpdateSNMP; }
            set
            {
                if (m_autoUpdateSNMP == value)
                    return;
                
                m_autoUpdateSNMP = value;
                RaisePropertyChanged(nameof(AutoUpdateSNMP));
            }
        }

        public bool ScheduledBackupEnabled
        {
            get { return m_scheduledBackupEnabled; }
            set
            {
                if (m_scheduledBackupEnabled == value)
                    return;
                                
                m_scheduledBackupEnabled = value;
                RaisePropertyChanged(nameof(ScheduledBackupEnabled));
            }
        }

        public DateTime ScheduledBackupStartTime
        {
            get { return m_scheduledBackupStartTime; }
            set
            {
                if (m_scheduledBackupStartTime == value)
                    return;
                
                m_scheduledBackupStartTime = value;
                RaisePropertyChanged(nameof(ScheduledBackupStartTime));
            }
        }
        
        /// <summary>
        /// Whole days; the dialog view model turns it into a TimeSpan with TimeSpan.FromDays on
        /// apply.
        /// </summary>
        public int ScheduledBackupInterval
        {
            get { return m_scheduledBackupInterval; }
            set
            {
                if (m_scheduledBackupInterval == value)
                    return;
                
                m_scheduledBackupInterval = value;
                RaisePropertyChanged(nameof(ScheduledBackupInterval));
            }
        }

        public int FirmwareUpgradeRetryCount
        {
            set
            {
                if (m_firmwareUpgradeRetryCount == value)
                    return;

                m_firmwareUpgradeRetryCount = value;
                RaisePropertyChanged(nameof(FirmwareUpgradeRetryCount));
            }
            get { return m_firmwareUpgradeRetryCount; }
        }

        /// <summary>
        /// Whole minutes; turned back into a TimeSpan with TimeSpan.FromMinutes on apply.
        /// </summary>
        public int FirmwareUpgradeNetworkStabilizationTimeInMinutes
        {
            set
            {
                if (m_firmwareUpgradeNetworkStabilizationTimeInMinutes == value)
                    return;

                m_firmwareUpgradeNetworkStabilizationTimeInMinutes = value;
                RaisePropertyChanged(nameof(FirmwareUpgradeNetworkStabilizationTimeInMinutes));
            }
            get { return m_firmwareUpgradeNetworkStabilizationTimeInMinutes; }
        }

        public bool ShowHostnameAndLocation
        {
            set
            {
                if (m_showHostnameAndLocation == value)
                    return;

                m_showHostnameAndLocation = value;
                RaisePropertyChanged(nameof(ShowHostnameAndLocation));
            }
            get { return m_showHostnameAndLocation; }
        }

        /// <summary>
        /// Only gates what is saved: when false, Apply stores 0 for the interval, while
        /// SnmpAutoRefreshInterval itself keeps its value here.
        /// </summary>
        public bool SnmpAutoRefreshEnabled
        {
            get { return m_snmpAutoRefreshEnabled; }
            set
            {
                if (m_snmpAutoRefreshEnabled == value)
                    return;

                m_snmpAutoRefreshEnabled = value;
                RaisePropertyChanged(nameof(SnmpAutoRefreshEnabled));
            }
        }

        public decimal SnmpAutoRefreshInterval
        {
            get { return m_snmpAutoRefreshInterval; }
            set
            {
                if (m_snmpAutoRefreshInterval == value)
                    return;

                m_snmpAutoRefreshInterval = value;
                RaisePropertyChanged(nameof(SnmpAutoRefreshInterval));
            }
        }

        public bool AlarmMonitoringEnabled
        {
            get { return m_alarmMonitoringEnabled; }
            set
            {
                if (m_alarmMonitoringEnabled == value)
                    return;

                m_alarmMonitoringEnabled = value;
                RaisePropertyChanged(nameof(AlarmMonitoringEnabled));
            }
        }

        public bool ShouldCombineLinkAndFrntDownAlarms
        {
            get { return m_shouldCombineLinkAndFrntDownAlarms; }
            set
            {
                if (m_shouldCombineLinkAndFrntDownAlarms == value)
                    return;

                m_shouldCombineLinkAndFrntDownAlarms = value;
                RaisePropertyChanged(nameof(ShouldCombineLinkAndFrntDownAlarms));
            }
        }

        public bool EventLoggingEnabled
        {
            get { return m_eventLoggingEnabled; }
            set
            {
                if (m_eventLoggingEnabled == value)
                    return;

                m_eventLoggingEnabled = value;
                RaisePropertyChanged(nameof(EventLoggingEnabled));
            }
        }

        public string EventExportDirectoryPath
        {
            get { return m_eventExportDirectoryPath; }
            set
            {
                if (String.Equals(m_eventExportDirectoryPath, value, StringComparison.Ordinal))
                    return;
                
                m_eventExportDirectoryPath = value;
                // Also raises a change for the browse command property, so bindings read it again
                // and receive a new RelayCommand instance.
                RaisePropertyChanged(nameof(BrowseEventExportDirectory));
                RaisePropertyChanged(nameof(EventExportDirectoryPath));
            }
        }
        
        /// <summary>
        /// Kept as a TimeSpan and handed to the alarm monitoring settings unchanged.
        /// </summary>
        public TimeSpan AlarmCacheExpirationTime
        {
            get { return m_alarmCacheExpirationTime; }
            set
            {
                if (m_alarmCacheExpirationTime == value)
                    return;

                m_alarmCacheExpirationTime = value;
                RaisePropertyChanged(nameof(AlarmCacheExpirationTime));
            }
        }

        public bool EnableSyslogServer
        {
            set
            {
                if (m_enableSyslogServer == value)
                    return;

                m_enableSyslogServer = value;
                RaisePropertyChanged(nameof(EnableSyslogServer));
            }
            get { return m_enableSyslogServer; }
        }

        public int SyslogLineRetainCount
        {
            set
            {
                if (m_syslogLineRetainCount == value)
                    return;

                m_syslogLineRetainCount = value;
                RaisePropertyChanged(nameof(SyslogLineRetainCount));
            }
            get { return m_syslogLineRetainCount; }
        }

        /// <summary>
        /// A new command is created on every read, which is what the extra change notification from
        /// EventExportDirectoryPath triggers.
        /// </summary>
        public ICommand BrowseEventExportDirectory => new RelayCommand(DoBrowseEventExportDirectory);

        private void DoBrowseEventExportDirectory()
        {
            // Opens the folder picker in the current export path when it names an existing
            // directory, otherwise in the user's Personal folder, for example when the path is
            // empty or the folder has been deleted.
            var path = m_dialogService.OpenFolderDialog(m_fileSystemService.DirectoryExists(EventExportDirectoryPath)
                ? EventExportDirectoryPath
                : Environment.GetFolderPath(Environment.SpecialFolder.Personal));

            // A null result keeps the previous path; any other result goes through the setter, so
            // the change and the command notification are raised.
            if (path != null)
                EventExportDirectoryPath = path;
        }

        /// <summary>
        /// Handed to the event logging settings as LinesPerCsvFile on apply.
        /// </summary>
        public int EventLinesPerCsvFile
        {
            get { return m_eventLinesPerCsvFile; }
            set
            {
                if (m_eventLinesPerCsvFile == value)
                    return;

                m_eventLinesPerCsvFile = value;
                RaisePropertyChanged(nameof(EventLinesPerCsvFile));
            }
        }

        /// <summary>
        /// Passed through to the settings factory as a plain flag on apply.
        /// </summary>
        public bool AutoDiscoverUnits
        {
            get { return m_autoDiscoverUnits; }
            set
            {
                if (m_autoDiscoverUnits == value)
                    return;

                m_autoDiscoverUnits = value;
                RaisePropertyChanged(nameof(AutoDiscoverUnits));
            }
        }
    }
}
