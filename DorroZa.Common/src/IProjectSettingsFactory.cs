/*
 * Builds an IProjectSettings from separate values. Here the backup start time, interval and
 * enabled flag are passed as separate arguments. IProjectSettings instead exposes a single
 * IAutomaticBackupSchedule.
 */
using System;

namespace DorroZa.Common
{
	public interface IProjectSettingsFactory
	{
		IProjectSettings Create(string snmpReadCommunity,
		                        bool autoUpdateSnmp,
		                        DateTime scheduledBackupStartTime,
		                        TimeSpan scheduledBackupInterval,
		                        bool scheduledBackupEnabled,
		                        FirmwareUpgradeSettings firmwareUpgradeSettings,
		                        bool showHostnameAndLocation,
		                        decimal snmpAutoRefreshInterval,
		                        AlarmMonitoringSettings alarmMonitoringSettings,
		                        bool autoDiscoverUnits,
		                        SyslogSettings syslogSettings);
	}
}
