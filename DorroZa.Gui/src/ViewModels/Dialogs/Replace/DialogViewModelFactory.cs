/*
 * Creates replace-dialog view models. The constructor stores the backup service, logger, scanner,
 * backup parser, dialog service, command runner and device-reference factory after rejecting null
 * for each. Create hands all of them, with the two nodes, to a new DialogViewModel. Because that
 * view model lists backups and compares firmware in its constructor, each Create call queries the
 * backup service and may parse a backup straight away.
 */
using System;
using log4net;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.Backup;

namespace DorroZa.Gui.ViewModels.Dialogs.Replace
{
    public class DialogViewModelFactory : IDialogViewModelFactory
    {
        /// <summary>
        /// Lists configurations for the original device and is also handed on to the replace
        /// command that Apply runs.
        /// </summary>
        private readonly IService m_backup;
        private readonly ILog m_log;
        private readonly IDeviceScanner m_deviceScanner;
        /// <summary>
        /// Used only by the view model constructor, to read the firmware version from the first
        /// backup.
        /// </summary>
        private readonly IConfigurationBackupParser m_configurationBackupParser;
        private readonly IDialogService m_dialogService;
        private readonly ICommandRunnerService m_commandRunnerService;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;

        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="backup"/> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="log"/> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="deviceScanner"/> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="configurationBackupParser"/> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="dialogService"/> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="commandRunnerService"/> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="deviceReferenceFactory"/> is <c>null</c>.</para>
        /// </exception>
        public DialogViewModelFactory(IService backup, ILog log, IDeviceScanner deviceScanner, IConfigurationBackupParser configurationBackupParser,
            IDialogService dialogService, ICommandRunnerService commandRunnerService, IDeviceReferenceFactory deviceReferenceFactory)
        {
            if (backup == null) throw new ArgumentNullException(nameof(backup));
            if (log == null) throw new ArgumentNullException(nameof(log));
            if (deviceScanner == null) throw new ArgumentNullException(nameof(deviceScanner));
            if (configurationBackupParser == null) throw new ArgumentNullException(nameof(configurationBackupParser));
            if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));
            if (commandRunnerService == null) throw new ArgumentNullException(nameof(commandRunnerService));
            if (deviceReferenceFactory == null) throw new ArgumentNullException(nameof(deviceReferenceFactory));

            m_backup = backup;
            m_log = log;
            m_deviceScanner = deviceScanner;
            m_configurationBackupParser = configurationBackupParser;
            m_dialogService = dialogService;
            m_commandRunnerService = commandRunnerService;
            m_deviceReferenceFactory = deviceReferenceFactory;
        }

        /// <summary>
        /// Null nodes are not checked here; the DialogViewModel constructor throws
        /// ArgumentNullException for them before any backup lookup happens.
        /// </summary>
        public IDialogViewModel Create(IVendorDeviceNode originalNode, IVendorDeviceNode newNode, IProjectSettings projectSettings)
        {
            return new DialogViewModel(originalNode, newNode, m_backup, m_log, m_deviceScanner, m_configurationBackupParser, m_dialogService, m_commandRunnerService, m_deviceReferenceFactory);
        }
    }
}
