/*
 * Project-wide options: default SNMP and admin credentials, update, discovery and display flags,
 * and nested blocks for firmware upgrades, backups, alarms and syslog.
 */
using System;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST
{
    [Serializable]
    public class ProjectSettings
    {
        public EncryptedString SnmpReadCommunity { get; set; }
        public EncryptedString AdminPassword { get; set; }
        public bool AutoUpdateSNMP { get; set; }
        public FirmwareUpgradeSettings FirmwareUpgradeSettings { get; set; }
        public AutomaticBackupSchedule BackupSchedule { get; set; }
        public bool ShowHostnameAndLocation { get; set; }
        /// <summary>
        /// A decimal, so the interval keeps its exact decimal digits through XML.
        /// </summary>
        public decimal SnmpAutoRefreshInterval { get; set; }
        public AlarmMonitoringSettings AlarmMonitoring { get; set; }
        public bool AutoDiscoverUnits { get; set; }
        public SyslogSettings SyslogSettings { get; set; }
    }
}
