/*
 * Read-only project settings: the SNMP community and refresh options, firmware upgrades, the
 * backup schedule, alarm monitoring, syslog, unit discovery and display choices.
 */
namespace DorroZa.Common
{
	public interface IProjectSettings
	{
		string SnmpReadCommunity { get; }
		bool AutoUpdateSNMP { get; }
		FirmwareUpgradeSettings FirmwareUpgradeSettings { get; }
		IAutomaticBackupSchedule BackupSchedule { get; }
		bool ShowHostnameAndLocation { get; }
		decimal SnmpAutoRefreshInterval { get; }
		AlarmMonitoringSettings AlarmMonitoring { get; }
		bool AutoDiscoverUnits { get; }
		SyslogSettings SyslogSettings { get; }
	}
}
