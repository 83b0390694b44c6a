/*
 * Deletes a stored configuration through the backup service as a non-cancellable command. Failures
 * are not rethrown: the exception is logged and its message is written to the target node's
 * OperationStatus. The command therefore finishes either way, and callers must read that status to
 * learn whether the delete failed.
 */
using System;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.Backup;
using log4net;

namespace DorroZa.Commands
{
    public class DeleteConfigurationCommand : NonCancellableCommand, IDeleteConfigurationCommand
    {
        private readonly INetworkNode m_targetObject;
        private readonly ConfigurationInfo m_config;
        private readonly IService m_backup;
        private readonly ILog m_log;

        public DeleteConfigurationCommand(INetworkNode targetObject, ConfigurationInfo config, IService backup, ILog log)
        {
            if (targetObject == null)
            {
                throw new ArgumentNullException(nameof(targetObject));
            }
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }
            if (backup == null)
            {
                throw new ArgumentNullException(nameof(backup));
            }
            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }
            m_targetObject = targetObject;
            m_config = config;
            m_backup = backup;
            m_log = log;
        }

        #region NonCancelableCommand implementation [overrides]

        protected override void DoExecute(ICommandStatusReporter commandStatusReporter)
        {
            try
            {
                m_backup.Delete(m_config);
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("Failed to delete configuration: {0}", e);
                // On success OperationStatus is not touched, so whatever status the node showed
                // before stays visible.
                m_targetObject.OperationStatus = e.Message;
            }
        }

        #endregion
    }
}
