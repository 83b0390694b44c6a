/*
 * Edits a stored configuration through the backup service as a non-cancellable command. Errors are
 * logged and their message is put in the target node's OperationStatus instead of being rethrown,
 * so the command always completes normally.
 */
using System;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.Backup;
using log4net;

namespace DorroZa.Commands
{
    public class EditCommand : NonCancellableCommand
    {
        private readonly INetworkNode m_targetObject;
        private readonly ConfigurationInfo m_config;
        private readonly IService m_backup;
        private readonly ILog m_log;

        public EditCommand(INetworkNode targetObject, ConfigurationInfo config, IService backup, ILog log)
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
        
        protected override void DoExecute(ICommandStatusReporter commandStatusReporter)
        {
            try
            {
                m_backup.Edit(m_config);
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("Failed to edit configuration: {0}", e);
                // A successful edit leaves OperationStatus unchanged, so only a failure is visible
                // in the node's status.
                m_targetObject.OperationStatus = e.Message;
            }
        }

    }
}
