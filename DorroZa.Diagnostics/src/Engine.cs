/*
 * Runs periodic device sampling on one long-running background task and republishes each result
 * through the MeasurementMade event. Devices are registered with Monitor while the engine is
 * stopped. Each one is resolved by IP address against the open project's physical network and
 * wrapped by the monitored-device factory. Start hands a snapshot of the registered devices to a
 * processor from the processor factory and calls its ProcessOne in a loop until cancelled. Stop
 * cancels and waits for that task, then forgets all registrations, so Monitor must be called again
 * before the next Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using DorroZa.Common;
using DorroZa.Diagnostics.Descriptors;
using DorroZa.Diagnostics.Processor;
using DorroZa.Services;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using  DorroZa.ApplicationServices;
using ILog = log4net.ILog;

namespace DorroZa.Diagnostics
{
    public class Engine : IEngine
    {
        /// <summary>
        /// Registered devices keyed by their descriptor; Monitor and Unmonitor throw while a
        /// sampling task exists, which keeps later registrations out of a running engine.
        /// </summary>
        private readonly IDictionary<IDeviceDescriptor, IMonitoredDevice> m_monitoredDevices = new Dictionary<IDeviceDescriptor, IMonitoredDevice>();
        private readonly IMonitoredDeviceFactory m_monitoredDeviceFactory;
        private readonly ILog m_log;
        private readonly IProcessorFactory m_processorFactory;
        /// <summary>
        /// Non-null from Start until Stop; every public member and OnProjectChanged use it as the
        /// started flag.
        /// </summary>
        private Task m_backgroundSamplingTask;
        private CancellationTokenSource m_cancellationTokenSource;

        /// <summary>
        /// Physical network of the open project, or null when no project is open; Monitor refuses
        /// to register devices while it is null.
        /// </summary>
        private INetwork m_network;

        public Engine(
            IGlobalState globalState, 
            IMonitoredDeviceFactory monitoredDeviceFactory,
            ILog log,
            IProcessorFactory processorFactory)
        {
            if (globalState == null)
                throw new ArgumentNullException("globalState");
            if (monitoredDeviceFactory == null)
                throw new ArgumentNullException("monitoredDeviceFactory");
            if (log == null)
                throw new ArgumentNullException("log");
            if (processorFactory == null)
                throw new ArgumentNullException("processorFactory");

            m_monitoredDeviceFactory = monitoredDeviceFactory;
            m_log = log;
            m_processorFactory = processorFactory;

            // The subscription keeps m_network in step with project switches, and the assignment
            // below covers a project that was already open.
            globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
            m_network = globalState.CurrentlyOpenProject?.PhysicalNetwork;
        }

        public event Action<IMeasurementEvent> MeasurementMade;

        private void OnProjectChanged(IProject project)
        {
            // Sampling works on devices of the old network, so it is stopped (which also clears
            // registrations) before the network is replaced.
            if (m_backgroundSamplingTask != null)
                Stop();
            m_network = project?.PhysicalNetwork;
        }

        public void Start(TimeSpan pollPeriod)
        {
            if (m_backgroundSamplingTask != null)
                throw new InvalidOperationException("Already started.");

            m_cancellationTokenSource = new CancellationTokenSource();

            try
            {
                // The processor is built inside the task from the live Values collection of
                // m_monitoredDevices, not from a copy taken here.
                m_backgroundSamplingTask = Task.Factory.StartNew(
                    () => BackgroundThread(m_processorFactory.Create(pollPeriod, m_monitoredDevices.Values)),
                    m_cancellationTokenSource.Token,
                    TaskCreationOptions.LongRunning,
                    TaskScheduler.Default);
            }
            catch
            {
                // If the task cannot be started, the token source is released and cleared so the
                // failed call leaves none behind before rethrowing.
                m_cancellationTokenSource.Dispose();
                m_cancellationTokenSource = null;
                throw;
            }
        }

        public void Stop()
        {
            if (m_backgroundSamplingTask == null)
                return;

            // Signals both the loop condition in BackgroundThread and the token handed to each
            // ProcessOne call.
            m_cancellationTokenSource.Cancel();

            try
            {
                // Blocks until the loop exits; a faulted or cancelled task surfaces here as an
                // AggregateException, which is only logged so that Stop still completes.
                m_backgroundSamplingTask.Wait();
            }
            catch (Exception e)
            {
                m_log.Error("Error stopping background thread", e);
            }

            m_cancellationTokenSource.Dispose();
            m_backgroundSamplingTask = null;
            m_monitoredDevices.Clear();
        }

        /// <summary>
        /// Disposing only stops sampling and does nothing when no task is running.
        /// </summary>
        public void Dispose() => Stop();

        public void Monitor(
            IDeviceDescriptor deviceDescriptor,
            IEnumerable<IConcreteMeasurementDescriptor> selectedMeasurements)
        {
            if (deviceDescriptor == null)
                throw new ArgumentNullException(nameof(deviceDescriptor));
            if (selectedMeasurements == null)
                throw new ArgumentNullException(nameof(selectedMeasurements));

            if (m_network == null)
                throw new InvalidOperationException("Network topology is currently not known.");

            if (m_backgroundSamplingTask != null)
                throw new InvalidOperationException("It is not possible to register new devices once the engine has started.");

            // A second registration of an equal descriptor is rejected rather than overwritten,
            // using the dictionary's equality for descriptors.
            if (m_monitoredDevices.ContainsKey(deviceDescriptor))
                throw new ArgumentException($"{deviceDescriptor} is already being monitored", nameof(deviceDescriptor));

            // The IP must resolve to exactly one node that is an IKnownDeviceNode; zero matches,
            // several matches, or another node type each raise ArgumentException.
            var matching = m_network.FindByIp(deviceDescriptor.IPAddress).ToArray();

            if (matching.Length == 0)
                throw new ArgumentException($"{deviceDescriptor} is not known", nameof(deviceDescriptor));

            if (matching.Length > 1)
                throw new ArgumentException($"There are more than one device with address {deviceDescriptor.IPAddress}", nameof(deviceDescriptor));

            var modelObject = matching[0] as IKnownDeviceNode;
            if (modelObject == null)
                throw new ArgumentException($"{deviceDescriptor} is not of a known model", nameof(deviceDescriptor));

            m_monitoredDevices[deviceDescriptor] = m_monitoredDeviceFactory.Create(
                modelObject,
                deviceDescriptor,
                selectedMeasurements);
        }

        public void Unmonitor(IDeviceDescriptor deviceDescriptor)
        {
            if (m_backgroundSamplingTask != null)
                throw new InvalidOperationException("It is not possible to register new devices once the engine has started.");

            // Removing a descriptor that was never registered is ignored, since Dictionary.Remove
            // just returns false.
            m_monitoredDevices.Remove(deviceDescriptor);
        }

        /// <summary>
        /// Runs on the long-running task and publishes each batch from the processor. An
        /// OperationCanceledException ends the loop quietly, while any other exception faults the
        /// task and is logged by Stop.
        /// </summary>
        private void BackgroundThread(IProcessor processor)
        {
            try
            {
                while (!m_cancellationTokenSource.IsCancellationRequested)
                    FireEvents(processor.ProcessOne(m_cancellationTokenSource.Token));
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Events are raised one by one, so a handler that throws is logged and the rest of the
        /// batch is still delivered; handlers run on the background thread.
        /// </summary>
        private void FireEvents(IEnumerable<IMeasurementEvent> measurementEvents)
        {
            foreach (var measurementEvent in measurementEvents)
            {
                try
                {
                    MeasurementMade?.Invoke(measurementEvent);
                }
                catch (Exception e)
                {
                    m_log.Error($"Exception thrown by event handler!", e);
                }
            }
        }
    }
}
