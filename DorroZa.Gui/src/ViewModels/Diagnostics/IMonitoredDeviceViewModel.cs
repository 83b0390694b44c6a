/*
 * Represents one device under diagnostics monitoring: its node, device descriptor, address,
 * hostname and location, and its observable collection of measurement descriptor view models.
 */
using System.Collections.ObjectModel;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Diagnostics
{
    public interface IMonitoredDeviceViewModel
    {
        IKnownDeviceNode Model { get; }

        DorroZa.Diagnostics.Descriptors.IDeviceDescriptor DeviceDescriptor { get; }

        System.Net.IPAddress IpAddress { get; }

        string Hostname { get; }

        string Location { get; }

        ObservableCollection<IAbstractMeasurementDescriptorViewModel> MeasurementDescriptors { get; }
    }
}
