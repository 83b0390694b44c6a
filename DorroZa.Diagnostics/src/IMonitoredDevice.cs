/*
 * A device being monitored. It pairs its descriptor and its model node with the concrete
 * measurements chosen for it.
 */
using System.Collections.Generic;
using DorroZa.Diagnostics.Descriptors;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Diagnostics
{
    public interface IMonitoredDevice
    {
        IDeviceDescriptor Descriptor { get; }

        IKnownDeviceNode ModelObject { get; }

        IEnumerable<IConcreteMeasurementDescriptor> SelectedMeasurements { get; }
    }
}
