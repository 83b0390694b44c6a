using System;

namespace DorroZa.Common
{
    /// <summary>
    /// DorroZa Project settings.
    /// </summary>
    public class ProjectSettings : IProjectSettings
    {
        /// <summary>
        /// Constructs DorroZa project settings.
        /// </summary>
        /// <param name="snmpReadCommunity">Default SNMP read community.</param>
        /// <param name="autoUpdateSnmp">Master switch for SNMP discovery.</param>
        /// <param name="scheduledBackupStartTime">Start time for scheduled backup.</param>
        /// <param name="scheduledBackupInterval">Interval for backup.</param>
        /// <param name="scheduledBackupEnabled">Determines whether automatic (scheduled) backup is enabled.</param>
        /// <param name="firmwareUpgradeSettings">Frimware upgrade settings.</param>
        /// <param name="showHostnameAndLocation">Determines whether device host name and location will bw shown in consoles.</param>
        /// <param name="snmpAutoRefreshInterval">Frequency of SNMP polling.</param>
        /// <param name="alarmMonitoringSettings">Alert monitoring settings.</param>
        public ProjectSettings(string snmpReadCommunity, bool autoUpdateSnmp, DateTime scheduledBackupStartTime, TimeSpan scheduledBackupInterval, 
                               bool scheduledBackupEnabled, FirmwareUpgradeSettings firmwareUpgradeSettings, bool showHostnameAndLocation, 
                               decimal snmpAutoRefreshInterval, AlarmMonitoringSettings alarmMonitoringSettings, 
                               bool autoDiscoverUnits, SyslogSettings syslogSettings)
        {
            // The nested settings objects must not be null, while the read community may be null.
            if (firmwareUpgradeSettings == null)
            {
                throw new ArgumentNullException("firmwareUpgradeSettings");
            }
            if (alarmMonitoringSettings == null)
            {
                throw new ArgumentNullException("alarmMonitoringSettings");
            }
            if (syslogSettings == null)
            {
                throw new ArgumentNullException(nameof(syslogSettings));
            }

            SnmpReadCommunity = snmpReadCommunity;
            AutoUpdateSNMP = autoUpdateSnmp;
            FirmwareUpgradeSettings = firmwareUpgradeSettings;
            ShowHostnameAndLocation = showHostnameAndLocation;
            // Stored as given, with no range check. Zero is passed through unchanged.
            SnmpAutoRefreshInterval = snmpAutoRefreshInterval;
            AlarmMonitoring = alarmMonitoringSettings;
            AutoDiscoverUnits = autoDiscoverUnits;
            SyslogSettings = syslogSettings;
            // The three backup arguments are grouped into one schedule object and are not exposed
            // on their own.
            BackupSchedule = new AutomaticBackupSchedule(scheduledBackupEnabled, scheduledBackupStartTime, scheduledBackupInterval);
        }
    
        /// <summary>
        /// SNMP read community. This becomes default SNMP read community used for SNMP discovery.
        /// This setting is obsolete. SNMP gets on detailed console use read communities specified per unit.
        /// </summary>
        public string SnmpReadCommunity { get; }

        /// <summary>
        /// Master switch for SNMP discovery.
        /// </summary>
        public bool AutoUpdateSNMP { get; }

        /// <summary>
        /// Firmware upgrade settings distributed with project file.
        /// </summary>
        public FirmwareUpgradeSettings FirmwareUpgradeSettings { get; }

        /// <summary>
        /// Automatic backup (schedule) settings.
        /// </summary>
        public IAutomaticBackupSchedule BackupSchedule { get; }

        /// <summary>
        /// Scheduler period in seconds. Default is 15s. Set rynntime settings to zero for disabling SNMP update in ones-console.
        /// </summary>
        public decimal SnmpAutoRefreshInterval { get; }

        /// <summary>
        /// Determines whether device description will be shown in consoles instead if ip address or mac address.
        /// </summary>
        public bool ShowHostnameAndLocation { get; }

        /// <summary>
        /// Alarm monitor settings.
        /// </summary>
        public AlarmMonitoringSettings AlarmMonitoring { get; }

        /// <summary>
        /// Determines whether to automatically discover all devices on installed network interfaces.
        /// If true, all devices in the project will be discovered, and those, not having project,
        /// will be discovered as temporary units.
        /// </summary>
        public bool AutoDiscoverUnits { get; }

        /// <summary>
        /// Gets syslog settings for the project
        /// </summary>
        public SyslogSettings SyslogSettings { get; }
    }
}
