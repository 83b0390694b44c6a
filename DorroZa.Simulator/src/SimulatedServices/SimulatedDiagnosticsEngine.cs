/*
 * Start copies the registrations made by Monitor, and a long-running task loops over that copy.
 * Each round, for each device, it finds the simulated device that owns the descriptor's IP address
 * inside a read transaction. It then answers each distinct OID that the selected SNMP probes need
 * and passes the answers to every probe. The events are raised after the transaction has closed.
 * Stop cancels the token, waits for the task, disposes the token source and clears the
 * registrations, so the next Start needs new Monitor calls. Stop waits at most for the round in
 * progress, because cancelling ends the wait between rounds at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SnmpSharpNet;
using DorroZa.Common;
using DorroZa.Diagnostics;
using DorroZa.Diagnostics.Descriptors;
using DorroZa.Diagnostics.Probes;
using DorroZa.Simulator.Models;

namespace DorroZa.Simulator.SimulatedServices
{
    /// <summary>
    /// Samples the monitored devices of the simulated topology once per poll period and raises
    /// MeasurementMade for each selected SNMP probe. The probes read the values the model holds:
    /// the SHDSL SNR of a port (0 while its link is down) and the device temperature; OIDs the model
    /// has no value for are left out, so their probes report "not supported". Like the real engine,
    /// devices are registered only while stopped, and Stop drops the registrations.
    /// </summary>
    public class SimulatedDiagnosticsEngine : IEngine
    {
        private const string SnrMarginOidPrefix = "1.3.6.1.2.1.10.48.1.5.1.2.";
        /// <summary>
        /// Matched as a whole OID in Answer, so only this exact OID gives the device's
        /// CurrentTemperature.
        /// </summary>
        private static readonly Oid s_deviceTemperatureOid = new Oid("1.3.6.1.2.1.99.1.1.1.4.1000");

        private readonly ISimulatorApplication m_simulatorApplication;
        private readonly ITimeProvider m_timeProvider;
        /// <summary>
        /// Makes the error measurements for a device that no simulated device matches and for
        /// probes that throw.
        /// </summary>
        private readonly IMeasurementFactory m_measurementFactory = new MeasurementFactory();
        /// <summary>
        /// Filled by Monitor and emptied by Unmonitor and Stop; Start hands the sampling task a
        /// copy, so that thread never reads this dictionary.
        /// </summary>
        private readonly IDictionary<IDeviceDescriptor, IConcreteMeasurementDescriptor[]> m_monitoredDevices = new Dictionary<IDeviceDescriptor, IConcreteMeasurementDescriptor[]>();
        /// <summary>
        /// Non-null exactly from Start until Stop ends; Start, Stop, Monitor and Unmonitor all use
        /// it as the started flag.
        /// </summary>
        private Task m_backgroundSamplingTask;
        private CancellationTokenSource m_cancellationTokenSource;

        public SimulatedDiagnosticsEngine(ISimulatorApplication simulatorApplication, ITimeProvider timeProvider)
        {
            if (simulatorApplication == null)
                throw new ArgumentNullException(nameof(simulatorApplication));
            if (timeProvider == null)
                throw new ArgumentNullException(nameof(timeProvider));

            m_simulatorApplication = simulatorApplication;
            m_timeProvider = timeProvider;
        }

        public event Action<IMeasurementEvent> MeasurementMade;

        /// <summary>
        /// pollPeriod is the pause after each full round, not the round-to-round interval: a 5 s
        /// period with rounds that take 1 s samples about every 6 s.
        /// </summary>
        public void Start(TimeSpan pollPeriod)
        {
            if (m_backgroundSamplingTask != null)
                throw new InvalidOperationException("Already started.");

            m_cancellationTokenSource = new CancellationTokenSource();
            var token = m_cancellationTokenSource.Token;
            // Taking the copy here means registrations changed after Start cannot reach the
            // running loop; Monitor and Unmonitor refuse them anyway while started.
            var devices = m_monitoredDevices.ToArray();
            // LongRunning asks for a thread of its own, since the loop blocks in WaitOne between
            // rounds.
            m_backgroundSamplingTask = Task.Factory.StartNew(
                () => BackgroundThread(devices, pollPeriod, token), token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// On an engine that is not started this returns at once and, unlike a Stop after Start,
        /// keeps the registrations.
        /// </summary>
        public void Stop()
        {
            if (m_backgroundSamplingTask == null)
                return;

            // Cancelling also signals the token's wait handle, so a loop sleeping in WaitOne wakes
            // at once instead of sleeping out the poll period.
            m_cancellationTokenSource.Cancel();
            try
            {
                // Blocks until the round in progress finishes; MeasurementMade handlers run on
                // that task's thread, so they must not call Stop or Dispose.
                m_backgroundSamplingTask.Wait();
            }
            catch (AggregateException)
            {
                // A sampling task cancelled before it ran; nothing was left running.
            }

            m_cancellationTokenSource.Dispose();
            m_backgroundSamplingTask = null;
            m_monitoredDevices.Clear();
        }

        public void Dispose() => Stop();

        /// <summary>
        /// Only while stopped and only once per descriptor (by the dictionary's key equality); the
        /// selection is copied, so the caller's sequence is enumerated once, here.
        /// </summary>
        public void Monitor(IDeviceDescriptor deviceDescriptor, IEnumerable<IConcreteMeasurementDescriptor> selectedMeasurements)
        {
            if (deviceDescriptor == null)
                throw new ArgumentNullException(nameof(deviceDescriptor));
            if (selectedMeasurements == null)
                throw new ArgumentNullException(nameof(selectedMeasurements));
            if (m_backgroundSamplingTask != null)
                throw new InvalidOperationException("It is not possible to register new devices once the engine has started.");
            if (m_monitoredDevices.ContainsKey(deviceDescriptor))
                throw new ArgumentException($"{deviceDescriptor} is already being monitored", nameof(deviceDescriptor));

            m_monitoredDevices[deviceDescriptor] = selectedMeasurements.ToArray();
        }

        /// <summary>
        /// A descriptor that is not registered is ignored, while a null one makes Dictionary.Remove
        /// throw ArgumentNullException.
        /// </summary>
        public void Unmonitor(IDeviceDescriptor deviceDescriptor)
        {
            if (m_backgroundSamplingTask != null)
                throw new InvalidOperationException("It is not possible to register new devices once the engine has started.");

            m_monitoredDevices.Remove(deviceDescriptor);
        }

        private void BackgroundThread(KeyValuePair<IDeviceDescriptor, IConcreteMeasurementDescriptor[]>[] devices, TimeSpan pollPeriod, CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                foreach (var device in devices)
                {
                    // Measure returns a finished list, so the read transaction is already closed
                    // and every probe has run before any handler sees an event.
                    foreach (var measurementEvent in Measure(device.Key, device.Value))
                    {
                        try
                        {
                            MeasurementMade?.Invoke(measurementEvent);
                        }
                        catch (Exception)
                        {
                            // As in the real engine, a throwing handler stops neither later
                            // events nor the sampling.
                        }
                    }
                }

                cancellationToken.WaitHandle.WaitOne(pollPeriod);
            }
        }

        /// <summary>
        /// Measurements whose probe is not an ISnmpProbe produce no event at all. When no simulated
        /// device owns the address, every SNMP measurement gets a "Device timed out." error.
        /// Otherwise two probes that both need the temperature OID cause one Answer call, and both
        /// receive the same one-element array.
        /// </summary>
        private IEnumerable<IMeasurementEvent> Measure(IDeviceDescriptor descriptor, IConcreteMeasurementDescriptor[] measurements)
        {
            var snmpMeasurements = measurements.Where(m => m.Probe is ISnmpProbe).ToArray();
            Vb[] values = null;

            using (m_simulatorApplication.BeginReadTransaction())
            {
                var topology = m_simulatorApplication.Topology;
                var device = topology.Devices.FirstOrDefault(d => d.Interfaces.Any(i => i.Address != null && Equals(i.Address.IpAddress, descriptor.IPAddress)));
                if (device != null)
                {
                    // OIDs that Answer returns null for are left out of the array rather than sent
                    // with an empty value.
                    values = snmpMeasurements.SelectMany(m => ((ISnmpProbe)m.Probe).RequiredOids)
                        .Distinct()
                        .Select(oid => Answer(topology, device, oid))
                        .Where(vb => vb != null)
                        .ToArray();
                }
            }

            // One timestamp is shared by all events of this device in this round.
            var now = m_timeProvider.UtcNow;
            return snmpMeasurements.Select(m => new MeasurementEvent(descriptor, values == null ? m_measurementFactory.CreateWithError("Device timed out.") : Probe(m, values), m, now)).ToList();
        }

        /// <summary>
        /// Turns an exception from the probe into an error measurement carrying its message, so one
        /// failing probe does not stop the others for the same device.
        /// </summary>
        private IMeasurement Probe(IConcreteMeasurementDescriptor measurement, Vb[] values)
        {
            try
            {
                return ((ISnmpProbe)measurement.Probe).Measure(values);
            }
            catch (Exception exception)
            {
                return m_measurementFactory.CreateWithError(exception.Message);
            }
        }

        /// <summary>
        /// The SNR OID is ...2.{ifIndex}.{ifIndex - 4096}.{side}.1, where ifIndex is the port id
        /// plus 4095 as the simulated scanner reports it.
        /// </summary>
        private static Vb Answer(Topology topology, Device device, Oid oid)
        {
            if (oid == s_deviceTemperatureOid)
            {
                return new Vb(oid, new Integer32(device.CurrentTemperature));
            }

            var text = oid.ToString();
            if (text.StartsWith(SnrMarginOidPrefix))
            {
                // For port Id 3 the match is the prefix plus "4098." (3 + 4096 − 1); the trailing
                // dot keeps ifIndex 4098 from matching an OID that starts with 40981.
                var port = device.Ports.FirstOrDefault(p => text.StartsWith($"{SnrMarginOidPrefix}{p.Id + 4096 - 1}."));
                if (port != null)
                {
                    // Up when its connection is up or when a host connection uses this port; a
                    // port without a connection counts as down unless the host uses it.
                    var isUp = (port.Connection?.Up ?? false) || topology.PhysicalNetwork.DorroZaConnections.Any(c => c.Port == port);
                    return new Vb(oid, new Integer32(isUp ? port.ShdslStatus.Snr : 0));
                }
            }

            // Reached for every other OID and for SNR OIDs of ports that this device does not
            // have.
            return null;
        }
    }
}
