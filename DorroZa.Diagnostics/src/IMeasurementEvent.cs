using System;
using DorroZa.Diagnostics.Descriptors;

namespace DorroZa.Diagnostics
{
    public interface IMeasurementEvent
    {
        IDeviceDescriptor Device { get; }

        IMeasurement Measurement { get; }

        IConcreteMeasurementDescriptor Descriptor { get; }

        /// <summary>
        /// The time (in UTC) that the measurement was made.
        /// </summary>
        DateTime TimestampUtc { get; }
    }
}
