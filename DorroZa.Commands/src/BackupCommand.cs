/*
 * Backs up a device's configuration as a cancellable command with a boolean result, in three
 * stages. DoPrepare turns the target node into a device reference and clears the exception and
 * result left by any earlier run. DoExecute passes that reference and the command's cancellation
 * token to the backup service and takes the Result of what it returns. DoApply then writes the
 * outcome back to the node. The stages share state through fields: m_exception and m_result carry
 * what DoExecute found to DoApply and to the Result property.
 */
using System;
using System.Threading;
using log4net;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.Commands
{
    public class BackupCommand : CancellableCommand<bool>, IBackupCommand
    {
        private readonly IDeviceNode m_targetObject;
        private readonly Services.Backup.IService m_backup;
        private readonly ILog m_log;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
        /// <summary>
        /// Null after a successful DoExecute; DoApply reads it to choose between the success and
        /// failure status.
        /// </summary>
        private Exception m_exception;
        private IDeviceReference m_deviceReference;
        private ConfigurationInfo m_result;

        public BackupCommand(IDeviceNode targetObject, Services.Backup.IService backup, ILog log, CancellationToken cancellationToken, IDeviceReferenceFactory deviceReferenceFactory)
            : base(cancellationToken)
        {
            if (targetObject == null)
            {
                throw new ArgumentNullException(nameof(targetObject));
            }
            if (backup == null)
            {
                throw new ArgumentNullException(nameof(backup));
            }
            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }
            if (deviceReferenceFactory == null)
            {
                throw new ArgumentNullException(nameof(deviceReferenceFactory));
            }

            m_targetObject = targetObject;
            m_backup = backup;
            m_log = log;
            m_deviceReferenceFactory = deviceReferenceFactory;
        }

        /// <summary>
        /// Gets the target object.
        /// </summary>
        public IDeviceNode TargetObject => m_targetObject;

        /// <summary>
        /// Gets the backup result.
        /// </summary>
        public ConfigurationInfo Result => m_result;

        #region CancellableCommand implementation [overrides]

        /// <summary>
        /// Prepares to backup.
        /// </summary>
        protected override void DoPrepare()
        {
            m_exception = null;
            // The reference is built here, before DoExecute, and DoExecute reuses it for the
            // backup call.
            m_deviceReference = m_deviceReferenceFactory.Create(m_targetObject);
            m_result = null;
        }

        /// <summary>
        /// Implements the backup.
        /// </summary>
        /// <param name="commandStatusReporter">The command status reporter.</param>
        /// <returns>True if the configuration was backed up; false otherwise.</returns>
        protected override bool DoExecute(ICommandStatusReporter commandStatusReporter)
        {
            commandStatusReporter.ReportProgress(0, "Backing up configuration");

            var result = false;

            try
            {
                m_exception = null;
                // Any exception from the call or from reading its Result reaches the catch below,
                // and m_result stays null.
                m_result = m_backup.Backup(m_deviceReference, CancellationToken).Result;

                result = true;
            }
            catch (Exception exception)
            {
                // Cancellation is unpacked and rethrown, so it ends the command instead of being
                // stored as a failure. Every other exception is kept and logged, and the method
                // still reports 100 and returns false.
                if (exception.UnpackSingleAggregatedOrSelf() is OperationCanceledException)
                {
                    exception.UnpackSingleAggregatedOrSelf().Rethrow();
                }

                m_exception = exception;
                m_log.ErrorFormat("Failed to back up configuration: {0}", exception);
            }

            commandStatusReporter.ReportProgress(100, "Backup completed");

            return result;
        }

        /// <summary>
        /// Applies the results of the execution.
        /// </summary>
        protected override void DoApply()
        {
            // Only a successful backup marks the owning project dirty; a failure leaves that flag
            // as it was.
            if (m_exception == null)
            {
                TargetObject.Network.Project.IsDirty = true;
            }

            // The status uses the unpacked message, so a single wrapped error shows its own text,
            // e.g. "Backup Fail (timeout)" rather than the wrapper's message.
            TargetObject.OperationStatus = m_exception == null
                ? "Backup complete"
                : $"Backup Fail ({m_exception.UnpackSingleAggregatedOrSelf().Message})";
        }
        #endregion

    }
}
