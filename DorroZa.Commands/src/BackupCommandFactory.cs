/*
 * Builds BackupCommand instances for a node and a cancellation token. It hands each one the backup
 * service, logger and device reference factory it was constructed with, and the constructor
 * rejects a null for any of them.
 */
using System;
using System.Threading;
using log4net;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Commands
{
    public class BackupCommandFactory : IBackupCommandFactory
    {
        private readonly Services.Backup.IService m_backup;
        private readonly ILog m_log;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;

        public BackupCommandFactory(Services.Backup.IService backup, ILog log, IDeviceReferenceFactory deviceReferenceFactory)
        {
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

            m_backup = backup;
            m_log = log;
            m_deviceReferenceFactory = deviceReferenceFactory;
        }

        /// <summary>
        /// Each call returns a new command. The node is not checked here, but a null node makes the
        /// BackupCommand constructor throw ArgumentNullException.
        /// </summary>
        public ICommand<bool> Create(IDeviceNode node, CancellationToken externalCancellationToken)
        {
            return new BackupCommand(node, m_backup, m_log, externalCancellationToken, m_deviceReferenceFactory);
        }
    }
}
