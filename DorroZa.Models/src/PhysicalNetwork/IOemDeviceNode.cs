/*
 * A known device node that reports network registration and session status: self-test, operating
 * mode, registration, RF level, provider, cell identifiers, packet network state and session
 * times, and CSD state, session count and session times. Each property has its own parameterless
 * change event, so handlers read the value again. The numeric values are nullable ints, so each
 * one can stay null.
 */
using Common = DorroZa.Common;
using PhysicalNetworkExceptions = DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Models.PhysicalNetwork
{
    public interface IOemDeviceNode : IKnownDeviceNode, IDeviceNode, INetworkNode, Common.IAttachedObjectBinder
    {
        string SelfTest { get; set; }
        event System.Action SelfTestChanged;

        string OperatingMode { get; set; }
        event System.Action OperatingModeChanged;

        string NetworkRegistration { get; set; }
        event System.Action NetworkRegistrationChanged;

        int? RfLevel { get; set; }
        event System.Action RfLevelChanged;

        string NetworkProvider { get; set; }
        event System.Action NetworkProviderChanged;

        string NetworkCellLocationId { get; set; }
        event System.Action NetworkCellLocationIdChanged;

        string NetworkCellId { get; set; }
        event System.Action NetworkCellIdChanged;

        string PacketNetworkConnectionState { get; set; }
        event System.Action PacketNetworkConnectionStateChanged;

        /// <summary>
        /// Current and total session times are kept separately for packet and CSD connections, and
        /// each has its own event.
        /// </summary>
        int? PacketNetworkCurrentSessionTime { get; set; }
        event System.Action PacketNetworkCurrentSessionTimeChanged;

        int? PacketNetworkTotalSessionTime { get; set; }
        event System.Action PacketNetworkTotalSessionTimeChanged;

        string CsdNetworkConnectionState { get; set; }
        event System.Action CsdNetworkConnectionStateChanged;

        int? CsdNetworkSessions { get; set; }
        event System.Action CsdNetworkSessionsChanged;

        int? CsdNetworkCurrentSessionTime { get; set; }
        event System.Action CsdNetworkCurrentSessionTimeChanged;

        int? CsdNetworkTotalSessionTime { get; set; }
        event System.Action CsdNetworkTotalSessionTimeChanged;
    }
}
