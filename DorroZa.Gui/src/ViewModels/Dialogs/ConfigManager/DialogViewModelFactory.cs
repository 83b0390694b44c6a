/*
 * Creates ConfigManager dialog view models for a given network. The constructor rejects null for
 * each of its nine services and keeps them in readonly fields. Create passes the network it
 * receives, together with those same services, to a new DialogViewModel. The view model scans the
 * backup directory in its own constructor, so every Create call reads the disk for the network's
 * project. A null network is rejected there, by that constructor, not here.
 */
using System;
using log4net;
using DorroZa.Common;
using DorroZa.DataAccess.Settings;
using DorroZa.ApplicationServices;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Dialogs.ConfigManager
{
    public class DialogViewModelFactory
        : IDialogViewModelFactory
    {
        private readonly IAppSettings m_appSettings;
        private readonly IFileSystemService m_fileSystemService;
        private readonly IDialogService m_dialogService;
        private readonly ILog m_log;
        private readonly IConfigurationFileFactory m_configManagerConfigurationFileFactory;
        private readonly IDeviceFactory m_configManagerDeviceFactory;
        private readonly IProcessStarter m_processStarter;
        private readonly ITimeProvider m_timeProvider;
        private readonly IDiffer m_differ;

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogViewModelFactory"/> class.
        /// </summary>
        /// <param name="appSettings"></param>
        /// <param name="fileSystemService"></param>
        /// <param name="dialogService"></param>
        /// <param name="log"></param>
        /// <param name="configManagerConfigurationFileFactory"></param>
        /// <param name="configManagerDeviceFactory"></param>
        /// <param name="processStarter"></param>
        /// <param name="timeProvider"></param>
        /// <param name="differ"></param>
        public DialogViewModelFactory(
            IAppSettings appSettings,
            IFileSystemService fileSystemService,
            IDialogService dialogService,
            ILog log,
            IConfigurationFileFactory configManagerConfigurationFileFactory,
            IDeviceFactory configManagerDeviceFactory,
            IProcessStarter processStarter,
            ITimeProvider timeProvider,
            IDiffer differ)
        {
            // The arguments are checked in parameter order, so the first null one decides which
            // parameter name the ArgumentNullException reports.
            if (appSettings == null)
                throw new ArgumentNullException("appSettings");
            if (fileSystemService == null)
                throw new ArgumentNullException("fileSystemService");
            if (dialogService == null)
                throw new ArgumentNullException("dialogService");
            if (log == null)
                throw new ArgumentNullException("log");
            if (configManagerConfigurationFileFactory == null)
                throw new ArgumentNullException("configManagerConfigurationFileFactory");
            if (configManagerDeviceFactory == null)
                throw new ArgumentNullException("configManagerDeviceFactory");
            if (processStarter == null)
                throw new ArgumentNullException("processStarter");
            if (timeProvider == null)
                throw new ArgumentNullException("timeProvider");
            if (differ == null)
                throw new ArgumentNullException("differ");

            m_appSettings = appSettings;
            m_fileSystemService = fileSystemService;
            m_dialogService = dialogService;
            m_log = log;
            m_configManagerConfigurationFileFactory = configManagerConfigurationFileFactory;
            m_configManagerDeviceFactory = configManagerDeviceFactory;
            m_processStarter = processStarter;
            m_timeProvider = timeProvider;
            m_differ = differ;
        }

        /// <summary>
        /// Creates a new IDialogViewModel instance.
        /// </summary>
        /// <param name="network">The network.</param>
        /// <returns>A new IDialogViewModel instance.</returns>
        public IDialogViewModel Create(INetwork network)
        {
            // The services are passed in the order the factory received them, with network placed
            // first. The two config-manager factories fill the configurationFileFactory and
            // deviceFactory parameters. Each call returns a new view model that shares these
            // service instances with every other one built by this factory.
            return new DialogViewModel(
                network,
                m_appSettings,
                m_fileSystemService,
                m_dialogService,
                m_log,
                m_configManagerConfigurationFileFactory,
                m_configManagerDeviceFactory,
                m_processStarter,
                m_timeProvider,
                m_differ);
        }
    }
}
