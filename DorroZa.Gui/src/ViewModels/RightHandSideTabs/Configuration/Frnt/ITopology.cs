/*
 * Defines the outcomes of checking a device topology. TopologyException carries exactly one such
 * outcome. ITopology exposes overall validity and status with change events, plus error text for
 * the whole topology, for a single device, or for one of a device's two ports.
 */
using System;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt
{
    public enum TopologyStatus
    {
        /// <summary>
        /// Ok must stay 0 and stay the only success value, because Status treats every other
        /// value as invalid.
        /// </summary>
        Ok = 0,
        NoFocalPoint,
        MoreThanOneFocalPoint,
        CyclesDetected,
        UnconnectedDevicesExist,
        InvalidBusTopology,
        EdgeDevicesMustHaveUplinks,
        InteriorDevicesHaveUplinks,
        InvalidUplink,
        InteriorFocalPoint,
        NotAllDevicesAreEnabled,
        NotAllDevicesAreCompatible,
        GeneralConfigError
    }

    /// <summary>
    /// LaxTopology throws this exception with GeneralConfigError after recording its per-port
    /// messages.
    /// </summary>
    public class TopologyException : Exception
    {
        public TopologyException(TopologyStatus status)
        {
            Status = status;
        }

        public TopologyStatus Status { get; }
    }

    public interface ITopology
    {
        event Action IsValidChanged;

        bool IsValid { get; }

        event Action StatusChanged;

        TopologyStatus Status { get; }

        string GetErrorMessage();

        string GetDeviceErrorMessage(IDeviceViewModel deviceViewModel);

        /// <summary>
        /// portM follows the same convention LaxTopology uses when recording errors: true goes with
        /// M-port messages and false with N-port messages.
        /// </summary>
        string GetPortErrorMessage(IDeviceViewModel deviceViewModel, bool portM);
    }
}
