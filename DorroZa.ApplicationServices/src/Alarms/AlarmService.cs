/*
 * Gathers alarm-relevant events into one concurrent queue: SNMP traps, SNMP reachability changes
 * of device nodes, and the baseline checks posted from outside. A single long-running background
 * task drains this queue. It may append each event to a log, then lets the event process itself
 * against this service through the repository methods (LastOrDefault, Add, Replace, Delete), which
 * change the numbered alarm list under m_lock. The list is saved when a save request is signalled,
 * or once after a batch in which any event reports a change. Initialize must be called first.
 * Enabling monitoring loads the stored alarms once per project and starts the task; disabling it
 * stops the task and unhooks the event sources. Freeze and Thaw hold back event processing, and
 * nested calls are counted.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using SnmpSharpNet;

using log4net;

using DorroZa.Common;
using DorroZa.ApplicationServices.Alarms.Thresholds;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.ApplicationServices.Alarms
{
    public class AlarmService : IAlarmService, IDisposable, IAlarmRepository
    {
        private readonly ISnmpTrapHost m_snmpTrapHost;
        private readonly ISnmpTrapParser m_snmpTrapParser;
        private readonly ILog m_log;
        private readonly IAlarmsSerializer m_alarmsSerializer;
        private readonly ITemperatureService m_temperatureService;
        private readonly ISnrService m_snrService;
        private readonly IDeviceFactory m_deviceFactory;
        private readonly ITimeProvider m_timeProvider;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private readonly IEventAppenderFactory m_eventAppenderFactory;

        /// <summary>
        /// Guards m_alarms and its entry list, which the worker thread and other callers both read
        /// and change.
        /// </summary>
        private readonly object m_lock = new object();
        /// <summary>
        /// Filled from any thread through AddEvent and drained only by the background worker.
        /// </summary>
        private readonly ConcurrentQueue<Event> m_eventQueue = new ConcurrentQueue<Event>();
        /// <summary>
        /// Set by AddEvent and by the last Thaw. Several Sets before the worker wakes count as one
        /// wake-up, which is enough because the worker drains the whole queue each time.
        /// </summary>
        private readonly AutoResetEvent m_eventsAvailableEvent = new AutoResetEvent(false);
        /// <summary>
        /// Set on acknowledge changes, replacements and deletions. The worker then saves the list
        /// even while the service is frozen.
        /// </summary>
        private readonly AutoResetEvent m_saveRequestEvent = new AutoResetEvent(false);
        /// <summary>
        /// Nesting depth of Freeze calls; event processing waits while it is above zero.
        /// </summary>
        private int m_freezeCount = 0;
        /// <summary>
        /// Empty placeholder until LoadPersistedAlarms replaces it.
        /// </summary>
        private AlarmCollection m_alarms = new AlarmCollection(0, new Alarm[0]);
        private IProject m_project = null;
        /// <summary>
        /// The project whose stored alarms m_alarms holds; set by LoadPersistedAlarms.
        /// </summary>
        private IProject m_alarmsProject = null;
        /// <summary>
        /// Non-null together with m_cancellationTokenSource while the worker runs;
        /// KillCurrentProcessingTask clears both.
        /// </summary>
        private Task m_backgroundProcessingTask = null;
        private CancellationTokenSource m_cancellationTokenSource = null;
        /// <summary>
        /// Last value sent through HasActiveAlarmsChanged, kept so that only real transitions are
        /// reported.
        /// </summary>
        private bool m_lastHasActiveAlarmsState = false;

        public AlarmService(ISnmpTrapHost snmpTrapHost, ISnmpTrapParser snmpTrapParser, ILog log, IAlarmsSerializer alarmsSerializer, ITimeProvider timeProvider, IUIThreadSynchronizer uiThreadSynchronizer, IEventAppenderFactory eventAppenderFactory, ITemperatureService temperatureService, ISnrService snrService, IDeviceFactory deviceFactory)
        {
            if (snmpTrapHost == null)
            {
                throw new ArgumentNullException(nameof(snmpTrapHost));
            }
            if (snmpTrapParser == null)
            {
                throw new ArgumentNullException(nameof(snmpTrapParser));
            }
            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }
            if (alarmsSerializer == null)
            {
                throw new ArgumentNullException(nameof(alarmsSerializer));
            }
            if (timeProvider == null)
            {
                throw new ArgumentNullException(nameof(timeProvider));
            }
            if (uiThreadSynchronizer == null)
            {
                throw new ArgumentNullException(nameof(uiThreadSynchronizer));
            }
            if (temperatureService == null)
            {
                throw new ArgumentNullException(nameof(temperatureService));
            }
            if (snrService == null)
            {
                throw new ArgumentNullException(nameof(snrService));
            }
            if (deviceFactory == null)
            {
                throw new ArgumentNullException(nameof(deviceFactory));
            }
            if (eventAppenderFactory == null)
            {
                throw new ArgumentNullException(nameof(eventAppenderFactory));
            }

            m_snmpTrapHost = snmpTrapHost;
            m_snmpTrapParser = snmpTrapParser;
            m_log = log;
            m_alarmsSerializer = alarmsSerializer;
            m_timeProvider = timeProvider;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
            m_temperatureService = temperatureService;
            m_snrService = snrService;
            m_deviceFactory = deviceFactory;
            m_eventAppenderFactory = eventAppenderFactory;
        }

        public event Action<IAlarm, AlarmStatus> AlarmAdded;

        public event Action<IAlarm> AlarmRemoved;

        public event Action Reloaded;

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while the worker
        /// changes the list.
        /// </summary>
        public IAlarm[] GetAlarmsSnapshot()
        {
            lock (m_lock)
            {
                return m_alarms.Entries.ToArray();
            }
        }

        /// <summary>
        /// Nested calls need as many Thaw calls. Events posted meanwhile stay queued.
        /// </summary>
        public void Freeze()
        {
            Interlocked.Increment(ref m_freezeCount);
        }

        public void Thaw()
        {
            // Only the Thaw that brings the count to zero wakes the worker, which then drains the
            // events that piled up. For example, Freeze, Freeze, Thaw leaves the count at 1 and
            // nothing runs.
            if (Interlocked.Decrement(ref m_freezeCount) == 0)
            {
                m_eventsAvailableEvent.Set();
            }
        }

        public void Initialize(IProject project)
        {
            if (project == null)
            {
                throw new ArgumentNullException();
            }

            // Must run before m_project is reassigned, because stopping unhooks the node and trap
            // handlers through the current project's network.
            KillCurrentProcessingTask();

            if (m_project != null)
            {
                m_project.SettingsChanged -= OnProjectSettingsChanged;
            }

            m_project = project;
            m_project.SettingsChanged += OnProjectSettingsChanged;

            // With monitoring off, nothing is loaded or started here; OnProjectSettingsChanged
            // does that later when monitoring is switched on.
            if (m_project.Settings.AlarmMonitoring.Enabled)
            {
                LoadPersistedAlarms();
                StartProcessingTask();
            }
        }

        private void OnProjectSettingsChanged(IProjectSettings oldSettings, IProjectSettings newSettings)
        {
            // Only a change of the Enabled flag matters; other settings changes are ignored.
            if (oldSettings.AlarmMonitoring.Enabled == newSettings.AlarmMonitoring.Enabled)
            {
                return;
            }

            if (newSettings.AlarmMonitoring.Enabled)
            {
                if (m_project == null)
                {
                    return;
                }

                // Guards against starting a second worker when monitoring is already running.
                if (IsBackgroundProcessingTaskStarted == false)
                {
                    // Loaded once per project, so alarm changes made while monitoring was off
                    // are kept.
                    if (m_alarmsProject != m_project)
                    {
                        LoadPersistedAlarms();
                    }
                    StartProcessingTask();
                }
            }
            else
            {
                KillCurrentProcessingTask();
            }
        }

        public void Stop()
        {
            KillCurrentProcessingTask();
        }

        public event Action<bool> HasActiveAlarmsChanged;

        public void Dispose()
        {
            if (m_project != null)
            {
                UnhookEventSources();
            }

            // The wait handles are disposed only after the worker has stopped, since the worker
            // waits on them.
            KillCurrentProcessingTask();

            m_eventsAvailableEvent.Dispose();
            m_saveRequestEvent.Dispose();
        }

        private void HookEventSources()
        {
            m_snmpTrapHost.TrapEvent += OnTrap;
            m_project.PhysicalNetwork.NodeAdded += OnNetworkNodeAdded;
            m_project.PhysicalNetwork.NodeReplaced += OnNetworkNodeReplaced;
            m_project.PhysicalNetwork.NodeRemoved += OnNetworkNodeRemoved;

            // Only nodes present now are hooked here; nodes added later are hooked through
            // OnNetworkNodeAdded.
            foreach (var node in m_project.PhysicalNetwork.Nodes.OfType<IKnownDeviceNode>())
            {
                HookSnmpReachableEventHandler(node);
            }
        }

        private void UnhookEventSources()
        {
            m_project.PhysicalNetwork.NodeAdded -= OnNetworkNodeAdded;
            m_project.PhysicalNetwork.NodeReplaced -= OnNetworkNodeReplaced;
            m_project.PhysicalNetwork.NodeRemoved -= OnNetworkNodeRemoved;
            m_snmpTrapHost.TrapEvent -= OnTrap;

            foreach (var node in m_project.PhysicalNetwork.Nodes.OfType<IKnownDeviceNode>())
            {
                UnhookAccessibilityEventHandler(node);
            }
        }

        /// <summary>
        /// Builds the device through the factory and stamps the event with the current UTC time at
        /// posting. Processing happens later on the worker.
        /// </summary>
        public void PostMissingConfigurationBaseline(IKnownDeviceNode node, bool baselineIsMissing)
        {
            AddEvent(new ConfigurationBaselineMissingEvent(m_deviceFactory.Create(node), m_timeProvider.UtcNow, baselineIsMissing, this));
        }

        public void PostConfigurationBaselineDifference(IKnownDeviceNode node, bool hasBaselineDifference)
        {
            AddEvent(new ConfigurationBaselineDifferenceEvent(m_deviceFactory.Create(node), m_timeProvider.UtcNow, hasBaselineDifference, this));
        }

        private void OnTrap(DateTime timestampUtc, IPAddress peerAddress, Oid trapOid, VbCollection trapVariables)
        {
            // The device lookup runs on the UI thread. The trap is queued only if a vendor device
            // node has the sender's address. A canceled lookup matches neither branch, so the trap
            // is dropped silently. Lookup failures are logged.
            FindAndCloneDevice(peerAddress)
                .ContinueWith(t =>
                              {
                                  if (t.Exception != null)
                                  {
                                      m_log.Error("Error occurred while finding device object on UI thread.", t.Exception.UnpackSingleAggregatedOrSelf());
                                  }
                                  else if (t.Status == TaskStatus.RanToCompletion)
                                  {
                                      var device = t.Result;
                                      if (device == null)
                                      {
                                          return;
                                      }

                                      AddEvent(new TrapEvent(m_snmpTrapParser.Parse(trapOid, trapVariables), timestampUtc, device, trapOid, trapVariables, this, m_temperatureService, m_log, m_snrService, m_project));
                                  }
                              });
        }

        /// <summary>
        /// Returns the most recently added matching alarm, searching under the lock. The predicate
        /// sees only entries that are already of type T.
        /// </summary>
        public T LastOrDefault<T>(Func<T, bool> predicate) where T : IAlarm
        {
            lock (m_lock)
            {
                return (T)m_alarms.Entries.LastOrDefault(a => a is T && predicate((T)a));
            }
        }

        public void Add(IAlarm alarm)
        {
            AddAlarm(alarm);
        }

        public void Replace(IAlarm oldAlarm, IAlarm newAlarm)
        {
            ReplaceAlarm(oldAlarm, newAlarm);
        }

        public void Delete(IAlarm alarm)
        {
            DeleteAlarm(alarm);
        }

        /// <summary>
        /// An acknowledgement does not change the list itself, so a save is requested and no event
        /// is raised.
        /// </summary>
        private void OnAcknowledgedChanged(IAlarm alarm)
        {
            m_saveRequestEvent.Set();
        }

        private void BackgroundWorkerThreadEntry(CancellationToken cancellationToken)
        {
            IEventAppender eventAppender = null;
            // WaitAny returns the lowest index among the signalled handles. Cancellation therefore
            // always wins. If new events and a save request are both pending, the events are
            // handled first and the save request stays set for the next pass.
            var waitHandleArray = new WaitHandle[] { cancellationToken.WaitHandle, m_eventsAvailableEvent, m_saveRequestEvent };

            while (true)
            {
                var eventHandle = waitHandleArray[WaitHandle.WaitAny(waitHandleArray)];

                if (cancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException(cancellationToken);
                }

                // Save requests are handled before the frozen check, so saving continues while the
                // service is frozen.
                if (eventHandle == m_saveRequestEvent)
                {
                    PersistAlarms();
                    continue;
                }

                // The wake-up has already been used up, so queued events wait until the last Thaw
                // sets the event again.
                if (IsFrozen)
                {
                    continue;
                }

                var persistAlarmsAfterwards = false;
                try
                {
                    // Settings are read once per drained batch, so a change in logging takes
                    // effect from the next wake-up.
                    var projectSettings = m_project.Settings;

                    Event @event;
                    while (m_eventQueue.TryDequeue(out @event))
                    {
                        if (projectSettings.AlarmMonitoring.EventLogging.Enabled)
                        {
                            try
                            {
                                if (eventAppender == null)
                                {
                                    // Created lazily on the first logged event and reused for the
                                    // life of this worker run. A restarted worker creates a new
                                    // one.
                                    eventAppender = m_eventAppenderFactory.Create(m_project);
                                }
                                eventAppender.Append(@event);
                            }
                            catch (Exception ex)
                            {
                                // A logging failure is only recorded. The event is still processed
                                // below.
                                m_log.Error("Failed to write event to log file", ex);
                            }
                        }
                        // True means the event changed the alarm list. The save then happens once
                        // after the batch, not once per event.
                        if (@event.Process())
                        {
                            persistAlarmsAfterwards = true;
                        }

                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }
                finally
                {
                    // Runs even when cancellation or an exception from Process ends the batch, so
                    // changes already made are still saved.
                    if (persistAlarmsAfterwards) PersistAlarms();
                }
            }
        }

        private void OnActiveChanged(IAlarm alarm)
        {
            // An alarm that goes inactive is no longer watched for activity changes.
            if (alarm.IsActive == false)
            {
                alarm.ActiveChanged -= OnActiveChanged;
            }

            var hasActiveAlarmsTemp = HasActiveAlarms;
            // Reports only transitions. For example, with two active alarms, deactivating the
            // first leaves the flag true and raises nothing; deactivating the second turns it
            // false and raises the event.
            if (hasActiveAlarmsTemp != m_lastHasActiveAlarmsState)
            {
                FireActiveChanged(hasActiveAlarmsTemp);
                m_lastHasActiveAlarmsState = hasActiveAlarmsTemp;
            }
        }

        private void FireActiveChanged(bool value)
        {
            // Raised on whichever thread changed the alarm, often the background worker.
            HasActiveAlarmsChanged?.Invoke(value);
        }

        private bool HasActiveAlarms
        {
            get
            {
                lock (m_lock)
                {
                    return m_alarms.Entries.Any(n => n.IsActive);
                }
            }
        }

        private bool IsFrozen
        {
            get
            {
                // Incrementing and then decrementing reads the count atomically. With one Freeze
                // in effect, the count goes 1 to 2 to 1, and 1 > 0 reports frozen.
                Interlocked.Increment(ref m_freezeCount);
                return Interlocked.Decrement(ref m_freezeCount) > 0;
            }
        }

        private void AddEvent(Event @event)
        {
            // The event is queued before the signal, so a worker woken by Set always finds it.
            m_eventQueue.Enqueue(@event);
            m_eventsAvailableEvent.Set();
        }

        private void AddAlarm(IAlarm alarm)
        {
            lock (m_lock)
            {
                m_alarms.Entries.Add(alarm);
            }

            alarm.AcknowledgedChanged += OnAcknowledgedChanged;
            alarm.ActiveChanged += OnActiveChanged;

            // Takes the current NextNumber and then advances it. With NextNumber 5, the alarm gets
            // 5 and the next one will get 6.
            alarm.Number = m_alarms.NextNumber++;

            // Every add reports true and records it as the last state, without reading the alarm's
            // own flag.
            FireActiveChanged(true);
            m_lastHasActiveAlarmsState = true;

            AlarmAdded?.Invoke(alarm, AlarmStatus.NewlyDetected);
        }

        private void ReplaceAlarm(IAlarm oldAlarm, IAlarm newAlarm)
        {
            lock (m_lock)
            {
                // Matches by reference, so an equal but different instance does not count as the
                // old alarm.
                var oldAlarmIndex = m_alarms.Entries.FirstIndexOrDefault(a => ReferenceEquals(a, oldAlarm));

                if (!oldAlarmIndex.HasValue)
                {
                    // If the old alarm is not in the list, the new one is added with a fresh
                    // number. Monitor locks are reentrant, so AddAlarm can take m_lock again here.
                    AddAlarm(newAlarm);
                    m_saveRequestEvent.Set();
                    return;
                }

                oldAlarm.AcknowledgedChanged -= OnAcknowledgedChanged;
                oldAlarm.ActiveChanged -= OnActiveChanged;

                m_alarms.Entries[oldAlarmIndex.Value] = newAlarm;

                newAlarm.AcknowledgedChanged += OnAcknowledgedChanged;
                newAlarm.ActiveChanged += OnActiveChanged;

                // The replacement takes the old alarm's slot and number, so the numbering stays
                // unchanged. Listeners see a removal followed by an addition.
                newAlarm.Number = oldAlarm.Number;

                AlarmRemoved?.Invoke(oldAlarm);
                AlarmAdded?.Invoke(newAlarm, AlarmStatus.NewlyDetected);

                m_saveRequestEvent.Set();
            }
        }

        private void DeleteAlarm(IAlarm alarm)
        {
            lock (m_lock)
            {
                var oldAlarmIndex = m_alarms.Entries.IndexOf(alarm);

                if (oldAlarmIndex < 0)
                {
                    return;
                }

                m_alarms.Entries.RemoveAt(oldAlarmIndex);

                alarm.AcknowledgedChanged -= OnAcknowledgedChanged;
                alarm.ActiveChanged -= OnActiveChanged;

                // Closes the gap in the numbering. For example, with alarms 1 to 4, deleting alarm
                // 2 turns the former 3 and 4 into 2 and 3.
                for (var i = oldAlarmIndex; i < m_alarms.Entries.Count; i++)
                {
                    var alarmElement = m_alarms.Entries[i];
                    alarmElement.Number -= 1;
                }

                AlarmRemoved?.Invoke(alarm);

                m_saveRequestEvent.Set();
            }
        }

        private void PersistAlarms()
        {
            try
            {
                lock (m_lock)
                {
                    // Writing under the lock keeps the list from changing while it is serialized.
                    // Failures are logged and not rethrown, so the worker keeps running.
                    m_alarmsSerializer.StoreAlarms(m_project, m_alarms);
                }
            }
            catch (Exception ex)
            {
                m_log.Error("Failed to persist alarms", ex);
            }
        }

        private void LoadPersistedAlarms()
        {
            lock (m_lock)
            {
                try
                {
                    m_alarms = m_alarmsSerializer.LoadAlarms(m_project);
                }
                catch (Exception ex)
                {
                    m_log.Error("Failed to load alarms", ex);
                    // A failed load leaves an empty list that numbers from 1, so monitoring can
                    // still start.
                    m_alarms = new AlarmCollection(1, new IAlarm[0]);
                }
                // Marks this project's alarms as loaded, so switching monitoring off and on again
                // keeps the in-memory list instead of reading the file again.
                m_alarmsProject = m_project;

                foreach (var alarm in m_alarms.Entries)
                {
                    // Listeners receive each stored alarm with the LoadedFromPersistence status
                    // rather than NewlyDetected.
                    AlarmAdded?.Invoke(alarm, AlarmStatus.LoadedFromPersistence);
                    // Loaded alarms get the acknowledge and active handlers here.
                    alarm.AcknowledgedChanged += OnAcknowledgedChanged;
                    alarm.ActiveChanged += OnActiveChanged;
                }
            }

            // Raised after the lock is released, so handlers can take a snapshot without blocking
            // on m_lock.
            Reloaded?.Invoke();
        }

        private void AwaitTask(Task task)
        {
            try
            {
                task.Wait();
            }
            catch (Exception ex)
            {
                // Cancellation is the normal way the worker ends, so it is not logged.
                if (ex.UnpackSingleAggregatedOrSelf() is OperationCanceledException)
                {
                    return;
                }

                m_log.Error("Task wait", ex.UnpackSingleAggregatedOrSelf());
            }
        }

        private void KillCurrentProcessingTask()
        {
            // Cancelling first wakes the worker out of WaitAny and any pending FindAndCloneDevice
            // wait, so the wait below can finish. The queue is not cleared, so events left in it
            // remain for the next worker.
            m_cancellationTokenSource?.Cancel();

            if (m_backgroundProcessingTask != null)
            {
                // Unhooking before waiting stops new traps and reachability events from arriving
                // while the worker shuts down.
                UnhookEventSources();
                AwaitTask(m_backgroundProcessingTask);
            }

            m_backgroundProcessingTask = null;

            if (m_cancellationTokenSource != null)
            {
                // Disposed only after the task has finished, because the worker and the device
                // lookups use this source's token.
                m_cancellationTokenSource.Dispose();
                m_cancellationTokenSource = null;
            }
        }

        private bool IsBackgroundProcessingTaskStarted => m_backgroundProcessingTask != null;

        /// <summary>
        /// On any failure, the service rolls back: it unhooks, drops the task, and detaches from
        /// the project, clearing m_project. It then rethrows, so Initialize must be called again.
        /// </summary>
        private void StartProcessingTask()
        {
            try
            {
                // setup variables
                m_cancellationTokenSource = new CancellationTokenSource();
                var cancellationToken = m_cancellationTokenSource.Token;

                // setup task
                m_backgroundProcessingTask = Task.Factory.StartNew(
                    _ =>
                    {
                        try
                        {
                            BackgroundWorkerThreadEntry(cancellationToken);
                        }
                        catch (OperationCanceledException)
                        {
                        }
                    },
                    cancellationToken,
                    TaskCreationOptions.LongRunning);

                // Hooked only after the task exists, so events always find a worker to wake.
                HookEventSources();
            }
            catch
            {
                UnhookEventSources();

                m_cancellationTokenSource?.Dispose();
                m_cancellationTokenSource = null;

                m_backgroundProcessingTask = null;

                if (m_project != null)
                {
                    m_project.SettingsChanged -= OnProjectSettingsChanged;
                }

                m_project = null;

                throw;
            }
        }

        private void OnNetworkNodeAdded(INetwork network, INetworkNode node)
        {
            // Only vendor device nodes are hooked as they are added. A replacement is handled as
            // the removal of the old node followed by the addition of the new one.
            if (node is IVendorDeviceNode)
            {
                HookSnmpReachableEventHandler((IKnownDeviceNode)node);
            }
        }

        private void OnNetworkNodeReplaced(INetwork network, INetworkNode old, INetworkNode @new)
        {
            OnNetworkNodeRemoved(network, old);
            OnNetworkNodeAdded(network, @new);
        }

        private void OnNetworkNodeRemoved(INetwork network, INetworkNode node)
        {
            if (node is IVendorDeviceNode)
            {
                UnhookAccessibilityEventHandler((IKnownDeviceNode)node);
            }
        }

        private void HookSnmpReachableEventHandler(IKnownDeviceNode node)
        {
            node.SNMPReachableChanged += OnNetworkNodeSnmpReachableChanged;
        }

        private void UnhookAccessibilityEventHandler(IKnownDeviceNode node)
        {
            node.SNMPReachableChanged -= OnNetworkNodeSnmpReachableChanged;
        }

        private void OnNetworkNodeSnmpReachableChanged(IDeviceNode node, AccessibilityState state)
        {
            // Other accessibility states produce no event. The event carries true when the device
            // is reachable and false when it is not.
            if (state == AccessibilityState.Inaccessible || state == AccessibilityState.Accessible)
            {
                AddEvent(new SnmpAccessibilityEvent(m_deviceFactory.Create((IKnownDeviceNode)node), state == AccessibilityState.Accessible, m_timeProvider.UtcNow, this));
            }
        }

        private Task<IDevice> FindAndCloneDevice(IPAddress peerAddress)
        {
            // Runs on a pool thread and marshals the node search onto the UI thread. It blocks
            // until the UI callback has run or the worker is cancelled. It yields the device built
            // from the first vendor node with the same IP address, or null if none matches.
            return Task.Factory.StartNew(
                       () =>
                       {
                           IDevice device = null;
                           using (var @event = new ManualResetEvent(false))
                           {
                               m_uiThreadSynchronizer.CallAsync(() =>
                                                                {
                                                                    device =
                                                                        m_project.PhysicalNetwork.Nodes.OfType<IVendorDeviceNode>().Where(n => Equals(n.IPAddress, peerAddress)).Select(n => m_deviceFactory.Create(n))
                                                                                 .FirstOrDefault();
                                                                    try
                                                                    {
                                                                        @event.Set();
                                                                    }
                                                                    catch (ObjectDisposedException)
                                                                    {
                                                                    }
                                                                },
                                                                false);
                               // Waking on the token as well keeps a stop from hanging when the UI
                               // callback never runs.
                               WaitHandle.WaitAny(new WaitHandle[] { @event, m_cancellationTokenSource.Token.WaitHandle });
                               // On cancellation the method throws and disposes the event; a UI
                               // callback that runs later ignores the ObjectDisposedException.
                               m_cancellationTokenSource.Token.ThrowIfCancellationRequested();
                               return device;
                           }
                       },
                       m_cancellationTokenSource.Token);
        }
    }
}
