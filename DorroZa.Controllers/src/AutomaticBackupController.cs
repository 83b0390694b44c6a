/*
 * Runs automatic backups of the open project's device nodes on a time-of-day schedule built from
 * the project's backup settings. Start subscribes to project switches and sets up scheduling for
 * the current project. Each switch tears down the old project's schedule and settings subscription
 * before setting up the new one, and any settings change rebuilds the schedule. The scheduled
 * action runs on the UI thread and skips its turn while the previous backup is still running. It
 * backs up nodes that have a chassis ID and that the vendor's capabilities report as supporting
 * backup.
 */
using System;
using System.Linq;
using log4net;
using VendorBranding;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Backup;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.Scheduling;

namespace DorroZa.Controllers
{
    public class AutomaticBackupController : IAutomaticBackupController
    {
        /// <summary>
        /// Only stores the dependencies; nothing is subscribed or scheduled until Start.
        /// </summary>
        public AutomaticBackupController(IGlobalState globalState,
            IEngine schedulingEngine,
            IService backupService,
            IVendor vendor,
            ILog log,
            IDeviceDescriptionFactory deviceDescriptionFactory,
            IUIThreadSynchronizer uiThreadSynchronizer)
        {
            if (globalState == null) throw new ArgumentNullException("globalState");
            if (schedulingEngine == null) throw new ArgumentNullException("schedulingEngine");
            if (backupService == null) throw new ArgumentNullException("backupService");
            if (vendor == null) throw new ArgumentNullException("vendor");
            if (log == null) throw new ArgumentNullException("log");
            if (deviceDescriptionFactory == null) throw new ArgumentNullException("deviceDescriptionFactory");
            if (uiThreadSynchronizer == null) throw new ArgumentNullException("uiThreadSynchronizer");
            m_globalState = globalState;
            m_schedulingEngine = schedulingEngine;
            m_backupService = backupService;
            m_vendor = vendor;
            m_log = log;
            m_deviceDescriptionFactory = deviceDescriptionFactory;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
        }

        public void Start()
        {
            m_globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
            m_project = m_globalState.CurrentlyOpenProject;
            if (m_project != null) SetupScheduling();
        }

        private void OnProjectChanged(IProject project)
        {
            // m_project still holds the old project here, so teardown detaches from the old
            // project's settings.
            if (m_project != null) TeardownSchedule();
            m_project = project;
            if (m_project != null) SetupScheduling();
        }

        public void Dispose()
        {
            m_globalState.CurrentlyOpenProjectChanged -= OnProjectChanged;
            if (m_project != null) TeardownSchedule();
        }

        private void SetupScheduling()
        {
            // When backups are disabled, no schedule is created, but the settings handler below is
            // still attached, so enabling backups later sets up the schedule.
            if(m_project.Settings.BackupSchedule.Enabled)
            {
                // The start time is converted to UTC before it reaches TimeOfDaySchedule; the
                // periodicity is passed unchanged.
                m_automaticBackupSchedule = new TimeOfDaySchedule(m_project.Settings.BackupSchedule.StartTime.ToUniversalTime(), m_project.Settings.BackupSchedule.Periodicity);
                m_schedulingEngine.Schedule(m_automaticBackupSchedule, () =>
                {
                    // The flag is only read and written on the UI thread (RunOnUIThread and
                    // UITaskScheduler), so an overlapping tick simply skips instead of starting a
                    // second backup.
                    if (m_isCurrentlyRunningBackup)
                    {
                        return;
                    }
                    try
                    {
                        m_isCurrentlyRunningBackup = true;
                        // The backup is not awaited; ContinueWith without options runs after
                        // success, failure or cancellation alike, clearing the flag on the UI task
                        // scheduler. With CancellationToken.None, this controller never cancels a
                        // backup.
                        m_backupService.Backup(
                            m_project.PhysicalNetwork.Nodes.OfType<IDeviceNode>().Where(CanBackupPredicate),
                            System.Threading.CancellationToken.None).ContinueWith(
                                t =>
                                {
                                    m_isCurrentlyRunningBackup = false;
                                }, m_uiThreadSynchronizer.UITaskScheduler);
                    }
                    catch(Exception exception)
                    {
                        // Only failures while starting Backup land here; the flag is reset so that
                        // the next tick can try again.
                        m_log.Error("Failed to start automatic backup.", exception.UnpackSingleAggregatedOrSelf());
                        m_isCurrentlyRunningBackup = false;
                    }
                }, RunOptions.RunOnUIThread);
            }
            // Paired with the unsubscribe in TeardownSchedule, so each setup holds exactly one
            // subscription.
            m_project.SettingsChanged += OnProjectSettingsChanged;
        }

        private void OnProjectSettingsChanged(IProjectSettings oldProjectSettings, IProjectSettings newProjectSettings)
        {
            // Every settings change, including unrelated ones, unschedules and reschedules; a
            // backup already running is left alone and its flag stays set.
            TeardownSchedule();
            SetupScheduling();
        }

        private void TeardownSchedule()
        {
            m_project.SettingsChanged -= OnProjectSettingsChanged;
            // Null when scheduling was disabled at setup.
            if (m_automaticBackupSchedule != null)
            {
                m_schedulingEngine.Unschedule(m_automaticBackupSchedule);
            }
            m_automaticBackupSchedule = null;
        }

        private bool CanBackupPredicate(IDeviceNode node)
        {
            // Nodes without a chassis ID are rejected before a device description is created, so
            // the factory only sees nodes that have one.
            return node.ChassisId != null && m_vendor.Devices.Capabilities.SupportsBackup(m_deviceDescriptionFactory.Create(node));
        }

        private readonly IGlobalState m_globalState;
        private readonly IEngine m_schedulingEngine;
        private readonly IVendor m_vendor;
        private readonly ILog m_log;
        private readonly IDeviceDescriptionFactory m_deviceDescriptionFactory;
        private readonly IService m_backupService;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private ISchedule m_automaticBackupSchedule;
        private bool m_isCurrentlyRunningBackup;
        private IProject m_project;
    }
}
