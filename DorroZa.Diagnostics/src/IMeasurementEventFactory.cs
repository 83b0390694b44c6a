/*
 * Combines a device, a measurement and its concrete descriptor into one measurement event.
 */
using DorroZa.Diagnostics.Descriptors;

namespace DorroZa.Diagnostics
{
    public interface IMeasurementEventFactory
    {
        IMeasurementEvent Create(
          IDeviceDescriptor device,
          IMeasurement measurement,
          IConcreteMeasurementDescriptor descriptor);
    }
}
