/*
 * Base for measurement descriptor nodes. Each node has a label, a parent typed as object, its
 * group and its monitored device.
 */
namespace DorroZa.Gui.ViewModels.Diagnostics
{
    public interface IAbstractMeasurementDescriptorViewModel
    {
        string Label { get; }

        object Parent { get; }

        IMeasurementDescriptorGroupViewModel ParentGroup { get; }

        IMonitoredDeviceViewModel MonitoredDevice { get; }
    }
}
