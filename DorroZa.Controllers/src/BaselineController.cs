/*
 * Checks each finished backup against the device's labelled baseline backup and raises or clears
 * the missing-baseline and baseline-difference alarms. Start attaches a project-change handler
 * and, while a project is open, listens for completed commands from the command runner. Each
 * completed backup is filtered on the raising thread, then compared on the UI thread through
 * ProcessBackupCommand. Dispose detaches both handlers, so Start must run first for any alarm to
 * be posted.
 */
using System;
using System.Linq;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Alarms;
using DorroZa.Common;
using DorroZa.Commands;
using DorroZa.Models;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.Backup;

namespace DorroZa.Controllers
{
    public class BaselineController : IBaselineController
    {
        /// <summary>
        /// Only stores the dependencies; nothing is subscribed until Start is called.
        /// </summary>
        public BaselineController(IGlobalState globalState, IUIThreadSynchronizer uiThreadSynchronizer, IService backupService, IAlarmService alarmService, ICommandRunnerService commandRunnerService, IDeviceReferenceFactory deviceReferenceFactory)
        {
            if (globalState == null) throw new ArgumentNullException("globalState");
            if (uiThreadSynchronizer == null) throw new ArgumentNullException("uiThreadSynchronizer");
            if (backupService == null) throw new ArgumentNullException("backupService");
            if (alarmService == null) throw new ArgumentNullException("alarmService");
            if (commandRunnerService == null) throw new ArgumentNullException("commandRunnerService");
            if (deviceReferenceFactory == null) throw new ArgumentNullException("deviceReferenceFactory");
            m_globalState = globalState;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
            m_backupService = backupService;
            m_alarmService = alarmService;
            m_commandRunnerService = commandRunnerService;
            m_deviceReferenceFactory = deviceReferenceFactory;
        }

        public void Start()
        {
            // The handler is attached before the current project is read, so a project opened in
            // between still causes a subscription through OnProjectChanged.
            m_globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
            m_project = m_globalState.CurrentlyOpenProject;
            if (m_project != null) ListenToBackups();
        }

        /// <summary>
        /// Unsubscribing before the swap keeps at most one completion handler attached: opening
        /// project A and then B leaves a single subscription, and closing (null) leaves none.
        /// </summary>
        private void OnProjectChanged(IProject project)
        {
            if (m_project != null) StopListeningToBackups();
            m_project = project;
            if (m_project != null) ListenToBackups();
        }

        private void ListenToBackups()
        {
            m_commandRunnerService.CommandCompletedEvent += OnRunCommandCompleted;
        }

        private void StopListeningToBackups()
        {
            m_commandRunnerService.CommandCompletedEvent -= OnRunCommandCompleted;
        }

        /// <summary>
        /// The sender is not used; any command that is not an IBackupCommand is dropped here.
        /// </summary>
        private void OnRunCommandCompleted(object sender, ICommandBase command)
        {
            var backupCommand = command as IBackupCommand;
            // Cancelled and failed backups are ignored so an incomplete result never raises or
            // clears a baseline alarm.
            if(backupCommand == null || backupCommand.IsCancelled || backupCommand.Result == null)
            {
                return;
            }
            // The check itself is posted to the UI thread because it sets the node's
            // OperationStatus and posts alarms.
            m_uiThreadSynchronizer.CallAsync(() =>
            {
                ProcessBackupCommand(backupCommand);
            });
        }

        public void Dispose()
        {
            StopListeningToBackups();
            m_globalState.CurrentlyOpenProjectChanged -= OnProjectChanged;
        }

        /// <summary>
        /// Outcomes: no baseline backup sets the missing alarm and leaves the difference alarm
        /// untouched; a found baseline clears the missing alarm and then sets or clears the
        /// difference alarm according to AreDifferent.
        /// </summary>
        private void ProcessBackupCommand(IBackupCommand backupCommand)
        {
            // Backups whose target is not an IKnownDeviceNode carry no baseline and are skipped.
            var dorroZaNode = backupCommand.TargetObject as IKnownDeviceNode;
            if(dorroZaNode == null)
            {
                return;
            }
            // Devices with no baseline label configured are not compared and their alarms are left
            // as they are.
            var baseline = dorroZaNode.Baseline.BackupBaseline;
            if(baseline == null)
            {
                return;
            }
            // The device reference is built once and shared by both the enumeration and the
            // comparison.
            var device = m_deviceReferenceFactory.Create(dorroZaNode);
            // The baseline is matched by label; the first backup with that label is used.
            var backupConfigurationInfo = m_backupService.Enumerate(device).FirstOrDefault(c => c.Label == baseline);
            if (backupConfigurationInfo == null)
            {
                backupCommand.TargetObject.OperationStatus = "Configuration baseline is missing.";
                // Post missing baseline alarm.
                m_alarmService.PostMissingConfigurationBaseline(dorroZaNode, true);
                // Quit
                return;
            }
            // Clearing the missing alarm here lets it resolve once the baseline backup exists
            // again.
            m_alarmService.PostMissingConfigurationBaseline(dorroZaNode, false); 
            // Compare backup result with known config.
            if(m_backupService.AreDifferent(device, backupConfigurationInfo, backupCommand.Result))
            {
                backupCommand.TargetObject.OperationStatus = "Configuration baseline difference detected.";
                // Post baseline difference alarm.
                m_alarmService.PostConfigurationBaselineDifference(dorroZaNode, true);
                return;
            }
            // An identical result clears the difference alarm, so a device brought back to its
            // baseline resolves the alarm on its next backup.
            m_alarmService.PostConfigurationBaselineDifference(dorroZaNode, false);
        }

        private readonly IGlobalState m_globalState;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private readonly IService m_backupService;
        private readonly IAlarmService m_alarmService;
        private readonly ICommandRunnerService m_commandRunnerService;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
        private IProject m_project;
    }
}
