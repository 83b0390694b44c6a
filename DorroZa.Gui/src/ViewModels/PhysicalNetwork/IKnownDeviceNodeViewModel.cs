using GraphX.PCL.Common.Interfaces;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
    /// <summary>
    /// A device whose model is recognised; alarm state is exposed here so the view can refresh when
    /// traps arrive.
    /// </summary>
    public interface IKnownDeviceNodeViewModel : IDeviceNodeViewModel
    {
        /// <summary>
        /// Indicates whether there are any unresolved alarms on the device represented by this node.
        /// Most of the time, the device's memory model indicates this value but some days/models/firmwares, 
        /// we need to find that out by observing SNMP traps (the device simply tells us that it has active
        /// alarms). Such devices need to implement IKnownDeviceNodeViewModel so that we may fire the
        /// the INPC event to notify the view that the alarms have changed.
        /// </summary>
        bool HasActiveAlarms { get; }

        /// <summary>
        /// Unsubscribes from alarm service events raised when new alarms appear or subside on the device.
        /// </summary>
        void UnsubscribeFromAlarmService();
    }
}
