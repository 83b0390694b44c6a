/*
 * Editable per-project settings, grouped by area: SNMP, scheduled backups, firmware upgrade
 * retries and stabilization, display, SNMP auto-refresh, alarms and event logging, unit discovery
 * and syslog. IsModified reports edits.
 */
using System;
using System.Windows.Input;

namespace DorroZa.Gui.ViewModels.Dialogs.ProjectSettings
{
    public interface IViewModel
    {
        bool IsModified { get; }

        string SnmpReadCommunity { set; get; }
        bool AutoUpdateSNMP { set; get; }

        bool ScheduledBackupEnabled { set; get; }
        /// <summary>
        /// Start time pairs with ScheduledBackupInterval, an int whose unit this contract does not
        /// state.
        /// </summary>
        DateTime ScheduledBackupStartTime { set; get; }
        int ScheduledBackupInterval { set; get; }

        int FirmwareUpgradeRetryCount { set; get; }
        int FirmwareUpgradeNetworkStabilizationTimeInMinutes { set; get; }
        bool ShowHostnameAndLocation { set; get; }

        bool SnmpAutoRefreshEnabled { set; get; }
        /// <summary>
        /// Decimal rather than int, unlike the other interval and count settings here.
        /// </summary>
        decimal SnmpAutoRefreshInterval { set; get; }

        bool AlarmMonitoringEnabled { set; get; }
        bool ShouldCombineLinkAndFrntDownAlarms { set; get; }
        bool EventLoggingEnabled { set; get; }
        string EventExportDirectoryPath { set; get; }
        /// <summary>
        /// Given as a TimeSpan, the only duration in this contract with an explicit unit type.
        /// </summary>
        TimeSpan AlarmCacheExpirationTime { set; get; }
        ICommand BrowseEventExportDirectory { get; }
        int EventLinesPerCsvFile { set; get; }

        bool AutoDiscoverUnits { set; get; }

        bool EnableSyslogServer { set; get; }
        int SyslogLineRetainCount { set; get; }
    }
}
