/*
 * Builds Processor instances from five services handed to the factory once, plus a poll period and
 * device list given on each call. All processors made by one factory share the same service
 * instances, so any state those services keep is shared between them. A null device sequence is
 * not checked here; the Processor constructor rejects it.
 */
using System;
using System.Collections.Generic;
using DorroZa.Common;
using DorroZa.Services;
using DorroZa.Diagnostics.Probes;
using DorroZa.Diagnostics.Probes.Snmp;

namespace DorroZa.Diagnostics.Processor
{
    /// <summary>
    /// Holds the shared services, so the engine supplies only the poll period and the devices when
    /// it starts.
    /// </summary>
    public class ProcessorFactory : IProcessorFactory
    {
        /// <summary>
        /// Kept only to pass on; the factory itself calls none of these services.
        /// </summary>
        private readonly ITimeProvider m_timeProvider;
        private readonly IThreadControl m_threadControl;
        private readonly IHighLevelSnmpClient m_highLevelSnmpClient;
        private readonly IMeasurementEventFactory m_measurementEventFactory;
        private readonly IMeasurementFactory m_measurementFactory;

        public ProcessorFactory(
            ITimeProvider timeProvider,
            IThreadControl threadControl,
            IHighLevelSnmpClient highLevelSnmpClient,
            IMeasurementEventFactory measurementEventFactory,
            IMeasurementFactory measurementFactory)
        {
            // The checks run in parameter order, so when several arguments are null, the exception
            // names the first.
            if (timeProvider == null)
                throw new ArgumentNullException(nameof(timeProvider));
            if (threadControl == null)
                throw new ArgumentNullException(nameof(threadControl));
            if (highLevelSnmpClient == null)
                throw new ArgumentNullException(nameof(highLevelSnmpClient));
            if (measurementEventFactory == null)
                throw new ArgumentNullException(nameof(measurementEventFactory));
            if (measurementFactory == null)
                throw new ArgumentNullException(nameof(measurementFactory));

            m_timeProvider = timeProvider;
            m_threadControl = threadControl;
            m_highLevelSnmpClient = highLevelSnmpClient;
            m_measurementEventFactory = measurementEventFactory;
            m_measurementFactory = measurementFactory;
        }

        /// <summary>
        /// Each call builds a new processor with its own queue. The device sequence is read once,
        /// in the Processor constructor.
        /// </summary>
        public IProcessor Create(TimeSpan pollPeriod, IEnumerable<IMonitoredDevice> monitoredDevices)
        {
            // The poll period is not checked here or in Processor, so a zero or negative period
            // gives no positive wait, and devices are polled back to back.
            return new Processor(pollPeriod, monitoredDevices, m_timeProvider, m_threadControl, m_highLevelSnmpClient, m_measurementEventFactory, m_measurementFactory);
        }
    }
}
