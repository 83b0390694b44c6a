using System;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt
{
    /// <summary>
    /// The result of checking an FRNT ring; every value except Ok means the setup is not valid.
    /// </summary>
    public enum TopologyStatus
    {
        Ok,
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

    public interface ITopology
    {
        /// <summary>
        /// IsValidChanged and StatusChanged are raised so views can refresh without polling.
        /// </summary>
        event Action IsValidChanged;

        bool IsValid { get; }

        event Action StatusChanged;

        TopologyStatus Status { get; }

        string GetErrorMessage();

        string GetDeviceErrorMessage(IDeviceViewModel deviceViewModel);

        /// <summary>
        /// When portM is true this gives the error for port M, and when false the error for port N.
        /// </summary>
        string GetPortErrorMessage(IDeviceViewModel deviceViewModel, bool portM);
    }
}
