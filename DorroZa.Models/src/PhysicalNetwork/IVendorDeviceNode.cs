/*
 * A known device node with vendor health data: firmware backup version, available memory, three
 * CPU usage values, FRNT mode, chassis temperature, uptime, a sum alarm and two power states. Each
 * of these has a parameterless change event. Architecture, Platform and Product have no events.
 * Most of these values are nullable, so they can stay null until set.
 */
using Common = DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{
    public interface IVendorDeviceNode : IKnownDeviceNode, IDeviceNode, INetworkNode, Common.IAttachedObjectBinder
    {
        Common.Version FirmwareBackupVersion { get; set; }
        event System.Action FirmwareBackupVersionChanged;

        int? AvailableMemory { get; set; }
        event System.Action AvailableMemoryChanged;

        int? CpuUsage1 { get; set; }
        event System.Action CpuUsage1Changed;

        int? CpuUsage5 { get; set; }
        event System.Action CpuUsage5Changed;

        int? CpuUsage15 { get; set; }
        event System.Action CpuUsage15Changed;

        Common.FrntMode? FRNTMode { get; set; }
        event System.Action FRNTModeChanged;

        int? ChassisTemperature { get; set; }
        event System.Action ChassisTemperatureChanged;

        long? SystemUptime { get; set; }
        event System.Action SystemUptimeChanged;

        AlarmState? SumAlarm { get; set; }
        event System.Action SumAlarmChanged;

        PowerState? Power1 { get; set; }
        event System.Action Power1Changed;

        PowerState? Power2 { get; set; }
        event System.Action Power2Changed;

        string Architecture { get; set; }
        string Platform { get; set; }
        string Product { get; set; }
    }
}
