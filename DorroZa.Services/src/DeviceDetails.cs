/*
 * Holds device-level facts as a settable property bag: identity, network settings, CPU and memory
 * load, firmware versions, VLAN membership and a group of Celar-specific connection, power and
 * alarm readings.
 */
using System.Collections.Generic;
using System.Net;
using DorroZa.Common;

namespace DorroZa.Services
{
    public class DeviceDetails
    {
        public DeviceDetails()
        {
            // VlanIds starts as an empty list so callers can add to it without a null check,
            // though the public setter can still replace it or set it to null.
            VlanIds = new List<int>();
        }

        public string Location { get; set; }
        public string Hostname { get; set; }
        public IPAddress Netmask { get; set; }
        public LldpChassisId LldpChassisId { get; set; }
        public int AvailableMemory { get; set; }
        public int CpuUsage1 { get; set; }
        public int CpuUsage5 { get; set; }
        public int CpuUsage15 { get; set; }
        public FrntMode FrntMode { get; set; }
        public IPAddress DefaultGateway { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public int ChassisTemperature { get; set; }
        public long SystemUptime { get; set; }
        public Version FirmwareVersion { get; set; }
        public Version FirmwareBackupVersion { get; set; }
        public string Family { get; set; }
        public List<int> VlanIds { get; set; }
        public string SelfTest { get; set; }
        public string OperatingMode { get; set; }

        // Celar-specifics
        public string NetworkRegistration { get; set; }
        public int RfLevel { get; set; }
        public string NetworkProvider { get; set; }
        public string NetworkCellLocationId { get; set; }
        public string NetworkCellId { get; set; }
        public string PacketNetworkConnectionState { get; set; }
        /// <summary>
        /// Session times and counts are plain ints, so any value that was never set reads as 0
        /// rather than missing.
        /// </summary>
        public int PacketNetworkCurrentSessionTime { get; set; }
        public int PacketNetworkTotalSessionTime { get; set; }
        public string CsdNetworkConnectionState { get; set; }
        public int CsdNetworkSessions { get; set; }
        public int CsdNetworkCurrentSessionTime { get; set; }
        public int CsdNetworkTotalSessionTime { get; set; }
        /// <summary>
        /// The power and alarm states are nullable, so null marks a state that was never set,
        /// unlike the int fields, which default to 0.
        /// </summary>
        public PowerState? Power1 { get; set; }
        public PowerState? Power2 { get; set; }
        public AlarmState? AlarmState { get; set; }
    }
}
