/*
 * Polls monitored devices over SNMP one at a time, least recently queried first, and turns the
 * results into measurement events. Devices sit in a C5 IntervalHeap ordered by last access.
 * ProcessOne takes the oldest, sleeps until its poll period has passed, queries it, and then
 * reinserts it with a fresh timestamp. Query failures are returned as error measurements rather
 * than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using C5;
using SnmpSharpNet;
using DorroZa.Common;
using DorroZa.Services;
using DorroZa.Diagnostics.Probes;
using DorroZa.Diagnostics.Probes.Snmp;

namespace DorroZa.Diagnostics.Processor
{
    public class Processor : IProcessor
    {
        private readonly TimeSpan m_pollPeriod;
        /// <summary>
        /// Min-heap on MonitoredDeviceEntry.CompareTo. Entries are removed and re-added around each
        /// poll so the heap sees the new timestamp.
        /// </summary>
        private readonly IntervalHeap<MonitoredDeviceEntry> m_queue = new IntervalHeap<MonitoredDeviceEntry>();
        private readonly ITimeProvider m_timeProvider;
        private readonly IThreadControl m_threadControl;
        private readonly IHighLevelSnmpClient m_highLevelSnmpClient;
        private readonly IMeasurementEventFactory m_measurementEventFactory;
        private readonly IMeasurementFactory m_measurementFactory;

        public Processor(
            TimeSpan pollPeriod,
            IEnumerable<IMonitoredDevice> monitoredDevices,
            ITimeProvider timeProvider,
            IThreadControl threadControl,
            IHighLevelSnmpClient highLevelSnmpClient,
            IMeasurementEventFactory measurementEventFactory,
            IMeasurementFactory measurementFactory)
        {
            if (monitoredDevices == null)
                throw new ArgumentNullException(nameof(monitoredDevices));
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

            // The period is a minimum gap per device, measured from the end of its previous query.
            // It is not validated, and a zero or negative period never sleeps.
            m_pollPeriod = pollPeriod;
            m_timeProvider = timeProvider;
            m_threadControl = threadControl;
            m_highLevelSnmpClient = highLevelSnmpClient;
            m_measurementEventFactory = measurementEventFactory;
            m_measurementFactory = measurementFactory;

            // Every entry starts with no LastAccess, so each device is polled once without waiting
            // before any sleeps begin.
            m_queue.AddAll(monitoredDevices.Select(md => new MonitoredDeviceEntry(md, timeProvider)));
        }

        public IReadOnlyCollection<IMeasurementEvent> ProcessOne(CancellationToken cancellationToken)
        {
            var entry = m_queue.FindMin();

            // With a 10 s period, a last access at t=100 s and now t=104 s, the sleep is 6 s; once
            // the period has passed the value is not positive and no sleep happens. The nullable
            // arithmetic makes sleepTime a TimeSpan?, hence .Value.
            var sleepTime = entry.LastAccess.HasValue
                ? entry.LastAccess + m_pollPeriod - m_timeProvider.UtcNow
                : TimeSpan.Zero;
            if (sleepTime > TimeSpan.Zero)
            {
                m_threadControl.Sleep(sleepTime.Value, cancellationToken);
            }

            // The entry leaves the heap before its LastAccess changes and is re-added afterwards,
            // because changing the ordering key of a held element would misorder the heap.
            var result = HandleEntry(entry);
            m_queue.DeleteMin();
            entry.UpdateLastAccess();
            m_queue.Add(entry);

            return result;
        }

        /// <summary>
        /// Queries the OIDs of all the device's SNMP-probe measurements in one request, with the
        /// node's effective read community and the descriptor's IP. Measurements with other probe
        /// types produce no event, and a device with none returns an empty list without querying.
        /// </summary>
        private IReadOnlyCollection<IMeasurementEvent> HandleEntry(MonitoredDeviceEntry entry)
        {
            var result = new List<IMeasurementEvent>();
            var measurements = entry.Device.SelectedMeasurements
                                    .Where(m => m.Probe is ISnmpProbe)
                                    .Select(m => new { Descriptor = m, Probe = (ISnmpProbe)m.Probe }).ToArray();
            if (measurements.Any())
            {
                IEnumerable<Oid> requiredOids = measurements.SelectMany(p => p.Probe.RequiredOids);
                try
                {
                    Vb[] values = m_highLevelSnmpClient.QueryMultipleValues(
                        entry.Device.ModelObject.EffectiveSnmpReadCommunity,
                        entry.Device.Descriptor.IPAddress,
                        requiredOids.ToArray());

                    foreach (var m in measurements)
                    {
                        result.Add(m_measurementEventFactory.Create(entry.Device.Descriptor, m.Probe.Measure(values), m.Descriptor));
                    }
                }
                catch (TimeoutException)
                {
                    // A timeout is reported as an error on each of the device's SNMP measurements
                    // instead of reaching the engine loop.
                    foreach (var m in measurements)
                    {
                        result.Add(m_measurementEventFactory.Create(entry.Device.Descriptor, m_measurementFactory.CreateWithError("Device timed out."), m.Descriptor));
                    }
                }
                catch (Exception exception)
                {
                    // Any other failure, including one thrown by a probe's Measure, uses the
                    // message from UnpackSingleAggregatedOrSelf.
                    var message = exception.UnpackSingleAggregatedOrSelf().Message;
                    foreach (var m in measurements)
                    {
                        result.Add(m_measurementEventFactory.Create(entry.Device.Descriptor, m_measurementFactory.CreateWithError(message), m.Descriptor));
                    }
                }
            }

            return result;
        }

        private class MonitoredDeviceEntry : IComparable<MonitoredDeviceEntry>
        {
            private readonly ITimeProvider m_timeProvider;

            public MonitoredDeviceEntry(IMonitoredDevice device, ITimeProvider timeProvider)
            {
                m_timeProvider = timeProvider;
                Device = device;
            }

            public DateTime? LastAccess { get; private set; }

            public IMonitoredDevice Device { get; }

            public void UpdateLastAccess() => LastAccess = m_timeProvider.UtcNow;

            /// <summary>
            /// Never-polled entries compare equal to each other and precede polled ones. Polled
            /// entries compare chronologically, and a null other sorts first.
            /// </summary>
            public int CompareTo(MonitoredDeviceEntry other)
            {
                if (ReferenceEquals(this, other) == true)
                    return 0;
                if (other == null)
                    return 1;
                if (!LastAccess.HasValue && !other.LastAccess.HasValue)
                    return 0;
                if (LastAccess.HasValue && !other.LastAccess.HasValue)
                    return 1;
                if (!LastAccess.HasValue && other.LastAccess.HasValue)
                    return -1;
                return LastAccess.Value.CompareTo(other.LastAccess.Value);
            }
        }
    }
}
