/*
 * Builds an IProjectSettings by passing every argument unchanged, in the same order, to the
 * ProjectSettings constructor, so callers depend only on the factory interface. No argument is
 * checked here.
 */
using System;

namespace DorroZa.Common
{
    /// <inheritdoc />
    public class ProjectSettingsFactory : IProjectSettingsFactory
    {
        /// <inheritdoc />
        public IProjectSettings Create(string snmpReadCommunity, bool autoUpdateSnmp, DateTime scheduledBackupStartTime, TimeSpan scheduledBackupInterval, bool scheduledBackupEnabled, FirmwareUpgradeSettings firmwareUpgradeSettings, bool showHostnameAndLocation, decimal snmpAutoRefreshInterval, AlarmMonitoringSettings alarmMonitoringSettings, bool autoDiscoverUnits, SyslogSettings syslogSettings)
        {
            return new ProjectSettings(snmpReadCommunity, autoUpdateSnmp, scheduledBackupStartTime, scheduledBackupInterval, scheduledBackupEnabled, firmwareUpgradeSettings, showHostnameAndLocation, snmpAutoRefreshInterval, alarmMonitoringSettings, autoDiscoverUnits, syslogSettings);
        }
    }
}
