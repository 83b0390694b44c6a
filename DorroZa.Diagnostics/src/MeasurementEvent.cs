/*
 * Immutable record tying one measurement to its source device, the measurement descriptor that
 * requested it, and the UTC time it was stamped.
 */
using System;
using DorroZa.Diagnostics.Descriptors;

namespace DorroZa.Diagnostics
{
    public class MeasurementEvent : IMeasurementEvent
    {
        public MeasurementEvent(
            IDeviceDescriptor device,
            IMeasurement measurement,
            IConcreteMeasurementDescriptor descriptor,
            DateTime timestampUtc)
        {
            // Device, measurement and descriptor are required. The timestamp is a value type and
            // is stored as given, with no check of its Kind.
            if (device == null)
                throw new ArgumentNullException(nameof(device));
            if (measurement == null)
                throw new ArgumentNullException(nameof(measurement));
            if (descriptor == null)
                throw new ArgumentNullException(nameof(descriptor));

            Device = device;
            Measurement = measurement;
            Descriptor = descriptor;
            TimestampUtc = timestampUtc;
        }

        public IDeviceDescriptor Device { get; }

        public IMeasurement Measurement { get; }

        public IConcreteMeasurementDescriptor Descriptor { get; }

        public DateTime TimestampUtc { get; }
    }
}
