/*
 * Builds a monitored device from a model node, its descriptor and the concrete measurements chosen
 * to be taken on it.
 */
using System.Collections.Generic;
using DorroZa.Diagnostics.Descriptors;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Diagnostics
{
    public interface IMonitoredDeviceFactory
    {
        IMonitoredDevice Create(
          IKnownDeviceNode modelObject,
          IDeviceDescriptor descriptor,
          IEnumerable<IConcreteMeasurementDescriptor> selectedMeasurements);
    }
}
