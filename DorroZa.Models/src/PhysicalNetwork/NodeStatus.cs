/*
 * The activity of a single node: idle, or one of several requests and operations in progress, such
 * as an extended-properties request, firmware upgrade, backup, restore or configuration change.
 */
namespace DorroZa.Models.PhysicalNetwork
{
    public enum NodeStatus
    {
        Idle,
        ExtendedPropertiesRequested,
        UpgradeRequested,
        Upgrading,
        UptimeRequested,
        ListConfigurationsRequested,
        BackupInProgress,
        RestoreInProgress,
        SetConfigInProgress
    }
}
