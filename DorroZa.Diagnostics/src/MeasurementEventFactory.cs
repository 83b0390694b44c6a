/*
 * Builds measurement events, stamping each one with the injected time provider's UtcNow.
 */
using System;
using DorroZa.Common;
using DorroZa.Diagnostics.Descriptors;

namespace DorroZa.Diagnostics
{
    public class MeasurementEventFactory : IMeasurementEventFactory
    {
        private readonly ITimeProvider m_timeProvider;

        public MeasurementEventFactory(ITimeProvider timeProvider)
        {
            if (timeProvider == null)
                throw new ArgumentNullException(nameof(timeProvider));
            m_timeProvider = timeProvider;
        }

        public IMeasurementEvent Create(
            IDeviceDescriptor device,
            IMeasurement measurement,
            IConcreteMeasurementDescriptor descriptor)
        {
            // The time is read when the event is created; in the processor that is right after a
            // probe has evaluated the query results, not when the query was sent.
            return new MeasurementEvent(device, measurement, descriptor, m_timeProvider.UtcNow);
        }
    }
}
