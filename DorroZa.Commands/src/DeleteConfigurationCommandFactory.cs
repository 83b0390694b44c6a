/*
 * Builds DeleteConfigurationCommand instances for a node and a configuration, reusing the backup
 * service and logger it was given. The constructor rejects a null for either of them.
 */
using System;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.Backup;
using log4net;

namespace DorroZa.Commands
{
    public class DeleteConfigurationCommandFactory : IDeleteConfigurationCommandFactory
    {
        private readonly IService m_backup;
        private readonly ILog m_log;

        public DeleteConfigurationCommandFactory(IService backup, ILog log)
        {
            if (backup == null)
            {
                throw new ArgumentNullException(nameof(backup));
            }
            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }
            m_backup = backup;
            m_log = log;
        }

        /// <summary>
        /// The node and config are checked by the DeleteConfigurationCommand constructor, which
        /// throws ArgumentNullException for a null.
        /// </summary>
        public ICommand Create(INetworkNode node, ConfigurationInfo config)
        {
            return new DeleteConfigurationCommand(node, config, m_backup, m_log);
        }
    }
}
