/*
 * Serializable project-wide settings. They include the SNMP read community and admin password as
 * EncryptedString values, SNMP refresh options, and nested firmware upgrade, backup schedule and
 * alarm monitoring settings. Display and discovery switches complete the set.
 */
using System;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1.AST
{
    [Serializable]
    public class ProjectSettings
    {
        public EncryptedString SnmpReadCommunity { get; set; }
        public EncryptedString AdminPassword { get; set; }
        public Boolean AutoUpdateSNMP { get; set; }
        public FirmwareUpgradeSettings FirmwareUpgradeSettings { get; set; }
        public AutomaticBackupSchedule BackupSchedule { get; set; }
        public Boolean ShowHostnameAndLocation { get; set; }
        public Int32 SnmpAutoRefreshInterval { get; set; }
        public AlarmMonitoringSettings AlarmMonitoring { get; set; }
        public Boolean AutoDiscoverUnits { get; set; }
    }
}
