/*
 * Creates MonitoredDevice instances for the engine's Monitor call, passing the node, descriptor
 * and selected measurements to the constructor, which validates them.
 */
using System.Collections.Generic;
using DorroZa.Diagnostics.Descriptors;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Diagnostics
{
    public class MonitoredDeviceFactory : IMonitoredDeviceFactory
    {
        public IMonitoredDevice Create(
            IKnownDeviceNode modelObject,
            IDeviceDescriptor descriptor,
            IEnumerable<IConcreteMeasurementDescriptor> selectedMeasurements)
        {
            return new MonitoredDevice(modelObject, descriptor, selectedMeasurements);
        }
    }
}
