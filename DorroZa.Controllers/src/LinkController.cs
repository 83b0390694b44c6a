/*
 * Reacts to link up and link down reports for ports in the currently open project's physical
 * network. Link monitor events can arrive on any thread and are posted to the UI thread before the
 * project model is touched. On link up, the port's connection is marked up, the owning device's
 * SNMP reachability is reset, and a per-chassis timer runs an update-connections command until the
 * connection is up again. On link down, the matching member of the aggregate connection between
 * the two devices is marked down. Start subscribes to project changes, switching projects stops
 * and restarts link listening, and Dispose unsubscribes and stops pending timers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using log4net;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Links;
using DorroZa.Common;
using DorroZa.Commands;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Controllers
{
    public class LinkController : ILinkController
    {
        private readonly IGlobalState m_globalState;
        private readonly ILinkMonitor m_linkMonitor;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private readonly IUpdateConnectionsCommandFactory m_updateConnectionsCommandFactory;
        private readonly ITimerFactory m_timerFactory;

        /// <summary>
        /// Pending connection-scan timer for each chassis ID. Once a key is present, a second scan
        /// for the same device is refused. Entries are removed by the timer itself after its second
        /// tick or a failure, or all at once when the project changes or on Dispose.
        /// </summary>
        private readonly IDictionary<LldpChassisId, ITimer> m_outstandingTimers =
            new Dictionary<LldpChassisId, ITimer>();

        private IProject m_project;
        private readonly ILog m_log;
        private readonly ICommandRunnerService m_commandRunnerService;

        public LinkController
        (
            IGlobalState globalState,
            ILinkMonitor linkMonitor,
            IUIThreadSynchronizer uiThreadSynchronizer,
            IUpdateConnectionsCommandFactory updateConnectionsCommandFactory,
            ITimerFactory timerFactory,
            ILog log,
            ICommandRunnerService commandRunnerService
        )
        {
            if(globalState == null)
                throw new ArgumentNullException(nameof(globalState));
            if(linkMonitor == null)
                throw new ArgumentNullException(nameof(linkMonitor));
            if(uiThreadSynchronizer == null)
                throw new ArgumentNullException(nameof(uiThreadSynchronizer));
            if(updateConnectionsCommandFactory == null)
                throw new ArgumentNullException(nameof(updateConnectionsCommandFactory));
            if(timerFactory == null)
                throw new ArgumentNullException(nameof(timerFactory));
            if(log == null)
                throw new ArgumentNullException(nameof(log));
            if(commandRunnerService == null)
                throw new ArgumentNullException(nameof(commandRunnerService));

            m_globalState = globalState;
            m_linkMonitor = linkMonitor;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
            m_updateConnectionsCommandFactory = updateConnectionsCommandFactory;
            m_timerFactory = timerFactory;
            m_log = log;
            m_commandRunnerService = commandRunnerService;
        }

        /// <summary>
        /// Subscribes before reading the current project, so a project opened later still arrives
        /// through OnProjectChanged.
        /// </summary>
        public void Start()
        {
            m_globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
            m_project = m_globalState.CurrentlyOpenProject;

            if(m_project != null)
                ListenToLinkChanges();
        }

        /// <summary>
        /// The old project is stopped first so its timers are discarded and the link handler is
        /// never subscribed twice; each open project holds exactly one subscription.
        /// </summary>
        private void OnProjectChanged(IProject project)
        {
            if(m_project != null)
                StopListeningToLinkChanges();

            m_project = project;

            if(m_project != null)
                ListenToLinkChanges();
        }

        private void ListenToLinkChanges()
        {
            m_linkMonitor.LinkChangedEvent += OnLinkChangedFromAnyThread;
        }

        private void StopListeningToLinkChanges()
        {
            // Each pending timer is turned off and disposed so no further scan runs against the
            // project being left.
            foreach(var timer in m_outstandingTimers)
            {
                timer.Value.TurnOff();
                timer.Value.Dispose();
            }
            m_outstandingTimers.Clear();

            m_linkMonitor.LinkChangedEvent -= OnLinkChangedFromAnyThread;
        }

        private void OnLinkChangedFromAnyThread(DateTime timestamp, IPAddress peerAddress, LldpPortId localLldpPortId,
                                                LinkStatus linkStatus)
        {
            // Handling is posted to the UI thread; the timestamp and peer address are not used.
            m_uiThreadSynchronizer.CallAsync(() => OnLinkChanged(localLldpPortId, linkStatus), false);
        }

        private void OnLinkChanged(LldpPortId localLldpPortId, LinkStatus linkStatus)
        {
            // Takes the first device port whose PortId equals the reported local port;
            // SingleOrDefault throws if one device has two ports with that ID. The result is null
            // when no project is open or no port matches.
            var port = m_project?.PhysicalNetwork.Nodes.OfType<IDeviceNode>()
               .Select
                (
                   device => device.Ports.SingleOrDefault(p => p.PortId == localLldpPortId)
                ).FirstOrDefault(p => p != null);

            if(port == null)
                return;

            switch(linkStatus)
            {
                case LinkStatus.Up:
                {
                    // FindNode looks up the device that owns a port with this PortId.
                    var netNode = FindNode(port);

                    if(netNode == null)
                        return;

                    if(port.PortConnection != null)
                        port.PortConnection.Up = true;
                    // Reachability is reset to Unknown when the link comes up.
                    netNode.SNMPReachable = AccessibilityState.Unknown;
                    PerformConnectionScan(netNode, port);

                    break;
                }
                case LinkStatus.Down:
                {
                    // A down report needs an existing connection with a known remote port and
                    // devices at both ends; otherwise it is ignored.
                    if(port.PortConnection == null)
                        return;

                    var remotePort = port.PortConnection.OtherPort(port);

                    if(remotePort == null)
                        return;

                    var nodeLoc = FindNode(port);
                    var nodeRem = FindNode(remotePort);

                    if(nodeRem == null || nodeLoc == null)
                        return;

                    // The aggregate connection between the two chassis is matched in either
                    // direction, then its member whose source or target port is the local port is
                    // marked down.
                    var con = m_project.PhysicalNetwork.Connections.OfType<IAggregatePortConnection>()
                                       .FirstOrDefault
                                        (
                                            c =>
                                                (c.Source.ChassisId == nodeLoc.ChassisId && c.Target.ChassisId == nodeRem.ChassisId) ||
                                                (c.Source.ChassisId == nodeRem.ChassisId && c.Target.ChassisId == nodeLoc.ChassisId)
                                        );

                    var portConnection = con?.PortConnections.FirstOrDefault
                                 (
                                     c =>
                                         c.SourcePort.PortId.Equals(localLldpPortId) || c.TargetPort.PortId.Equals(localLldpPortId)
                                 );

                    if(portConnection != null)
                        portConnection.Up = false;

                    break;
                }
            }
        }

        private IDeviceNode FindNode(IPort port)
        {
            return m_project.PhysicalNetwork.Nodes.OfType<IDeviceNode>()
                            .FirstOrDefault(networkNode => networkNode.Ports.Any(p => p.PortId == port.PortId));
        }

        /// <summary>
        /// The first tick fires after 2 s and later ticks every 45 s. Tick 1 runs the command
        /// unless the connection is already up. Tick 2, at 47 s, does the same and then schedules
        /// the timer's removal. So at most two commands run per scan.
        /// </summary>
        private void PerformConnectionScan(IDeviceNode netNode, IPort port)
        {
            if(m_outstandingTimers.ContainsKey(netNode.ChassisId))
                return;

            int attempt = 0;

            var timer = m_timerFactory.Create
            (
                _ =>
                {
                    attempt++;

                    try
                    {
                        // The early return still runs the finally block, so a connection that came
                        // up still ends the timer on the second tick.
                        if(port.PortConnection != null && port.PortConnection.Up)
                            return;

                        m_commandRunnerService.RunCommand(m_project.PhysicalNetwork,
                                                          m_updateConnectionsCommandFactory.Create(netNode, CancellationToken.None));
                    }
                    catch(Exception e)
                    {
                        m_log.Error("Failed to start the command", e);
                        // Forcing the counter to 2 makes the finally block remove the timer after
                        // the first failure.
                        attempt = 2;
                    }
                    finally // Clear resources before leaving
                    {
                        // Removal is posted to the UI thread, where the dictionary is otherwise
                        // changed. TryGetValue covers the case where the entries were already
                        // cleared by a project change.
                        if(attempt > 1)
                            m_uiThreadSynchronizer.CallAsync
                            (
                                () =>
                                {
                                    if(m_outstandingTimers.TryGetValue(netNode.ChassisId, out var t))
                                    {
                                        t.TurnOff();
                                        t.Dispose();
                                        m_outstandingTimers.Remove(netNode.ChassisId);
                                    }
                                },
                                false
                            );
                    }
                }
            );

            // The timer is added to the dictionary before it is started, so the removal in its
            // callback can find the entry.
            m_outstandingTimers.Add(netNode.ChassisId, timer);
            timer.Change(TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(45));
        }

        /// <summary>
        /// Pending timers are stopped before the project-change handler is detached.
        /// </summary>
        public void Dispose()
        {
            StopListeningToLinkChanges();

            m_globalState.CurrentlyOpenProjectChanged -= OnProjectChanged;
        }
    }
}
