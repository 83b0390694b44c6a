/*
 * Periodically refreshes SNMP data for the open project's device nodes that lack the Filter tag,
 * at the interval in minutes set in the project settings. A TimeOfDaySchedule anchored at the
 * current UTC time is registered with the scheduling engine to run on the UI thread. The schedule
 * is rebuilt when the project changes or the interval setting changes, and an interval of 0
 * registers none. A flag prevents overlapping refreshes: it is set when a refresh starts and
 * cleared when the refresh task finishes or the start throws.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Snmp;
using DorroZa.ApplicationServices.Tagging;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.Scheduling;

namespace DorroZa.Controllers
{
    public class SnmpAutoRefreshController : ISnmpAutoRefreshController
    {
        private readonly ITimeProvider m_timeProvider;
        private readonly ILog m_log;
        private readonly IGlobalState m_globalState;
        private readonly IEngine m_schedulingEngine;
        private readonly IService m_snmpService;
        /// <summary>
        /// Holds the registered schedule, or null when none is registered, so teardown knows what
        /// to unschedule.
        /// </summary>
        private ISchedule m_automaticSnmpRefreshSchedule;
        /// <summary>
        /// True from the start of a refresh until its task completes.
        /// </summary>
        private bool m_isCurrentlyRunningSnmpRefresh;
        private IProject m_project;

        public SnmpAutoRefreshController(IGlobalState globalState, IEngine schedulingEngine, IService snmpService,
                                         ITimeProvider timeProvider, ILog log)
        {
            if(globalState == null)
                throw new ArgumentNullException(nameof(globalState));
            if(schedulingEngine == null)
                throw new ArgumentNullException(nameof(schedulingEngine));
            if(snmpService == null)
                throw new ArgumentNullException(nameof(snmpService));
            if(timeProvider == null)
                throw new ArgumentNullException(nameof(timeProvider));
            if(log == null)
                throw new ArgumentNullException(nameof(log));

            m_globalState = globalState;
            m_schedulingEngine = schedulingEngine;
            m_snmpService = snmpService;
            m_timeProvider = timeProvider;
            m_log = log;
        }

        public void Start()
        {
            m_project = m_globalState.CurrentlyOpenProject;
            m_globalState.CurrentlyOpenProjectChanged += OnProjectChanged;

            if(m_project != null)
            {
                SetupScheduling();
                m_project.SettingsChanged += OnProjectSettingsChanged;
            }
        }

        private void OnProjectChanged(IProject project)
        {
            if(m_project != null)
            {
                m_project.SettingsChanged -= OnProjectSettingsChanged;
                TeardownSchedule();
            }

            m_project = project;

            if(m_project != null)
            {
                SetupScheduling();
                m_project.SettingsChanged += OnProjectSettingsChanged;
            }
        }

        private void OnProjectSettingsChanged(IProjectSettings oldSettings, IProjectSettings newSettings)
        {
            // Changes to other settings leave the schedule as it is.
            if(oldSettings.SnmpAutoRefreshInterval == newSettings.SnmpAutoRefreshInterval)
                return;

            // Teardown comes before setup so only one schedule is ever registered.
            TeardownSchedule();
            SetupScheduling();
        }

        public void Dispose()
        {
            TeardownSchedule();
            if(m_project != null)
                m_project.SettingsChanged -= OnProjectSettingsChanged;
        }

        private void SetupScheduling()
        {
            // A value of 0 disables the refresh. For example, 15 gives a schedule that repeats
            // every 15 minutes starting from now.
            if(m_project.Settings.SnmpAutoRefreshInterval != 0)
            {
                m_automaticSnmpRefreshSchedule = new TimeOfDaySchedule
                (
                    m_timeProvider.UtcNow,
                    TimeSpan.FromMinutes((double)m_project.Settings.SnmpAutoRefreshInterval)
                );
                m_schedulingEngine.Schedule
                (
                    m_automaticSnmpRefreshSchedule,
                    () =>
                    {
                        // A tick that arrives while the previous refresh is still running is
                        // skipped rather than queued.
                        if(m_isCurrentlyRunningSnmpRefresh)
                            return;

                        try
                        {
                            m_isCurrentlyRunningSnmpRefresh = true;

                            // The node list is built once and used both for the reachability reset
                            // and for the refresh.
                            var list = m_project.PhysicalNetwork.Nodes.OfType<IDeviceNode>()
                                                .Where(n => !n.GetAttachedObject<ITagHolder>().HasTag(CommonTags.Filter))
                                                .ToList();

                            // Accessible becomes Unknown, while Inaccessible and Unknown stay as
                            // they are.
                            foreach(var node in list)
                                node.SNMPReachable = node.SNMPReachable == AccessibilityState.Accessible
                                                         ? AccessibilityState.Unknown
                                                         : node.SNMPReachable;

                            // The continuation has no success condition, so it clears the flag
                            // even when the task faults or is cancelled. ExecuteSynchronously runs
                            // it on the thread that completes the task.
                            m_snmpService.Refresh(m_project.PhysicalNetwork, list, CancellationToken.None)
                                      .ContinueWith
                                       (
                                           t => { m_isCurrentlyRunningSnmpRefresh = false; }, TaskContinuationOptions.ExecuteSynchronously
                                       );
                        }
                        catch(Exception e)
                        {
                            m_log.Error("Failed to auto refresh via SNMP", e);
                            // Clearing the flag after a synchronous failure lets the next tick try
                            // again.
                            m_isCurrentlyRunningSnmpRefresh = false;
                        }
                    },
                    RunOptions.RunOnUIThread
                );
            }
        }

        /// <summary>
        /// Calling this when nothing is scheduled does nothing.
        /// </summary>
        private void TeardownSchedule()
        {
            if(m_automaticSnmpRefreshSchedule != null)
            {
                m_schedulingEngine.Unschedule(m_automaticSnmpRefreshSchedule);
                m_automaticSnmpRefreshSchedule = null;
            }
        }
    }
}
