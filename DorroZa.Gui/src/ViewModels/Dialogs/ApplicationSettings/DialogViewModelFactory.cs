/*
 * Builds the application-settings DialogViewModel from eight collaborators captured once at
 * construction. The constructor stores the settings, the settings service, the messenger, the file
 * system service and four factories. Create hands the same instances, in the same order, to a new
 * DialogViewModel on every call. Nothing is cached between calls, so each dialog gets a fresh view
 * model that shares these service instances with all earlier ones.
 */
using System;
using GalaSoft.MvvmLight.Messaging;
using DorroZa.Common;
using DorroZa.DataAccess.Settings;
using DorroZa.Gui.ViewModels.Dialogs.ProjectSettings;

namespace DorroZa.Gui.ViewModels.Dialogs.ApplicationSettings
{
    public class DialogViewModelFactory
        : IDialogViewModelFactory
    {
        private readonly IAppSettings m_settings;
        private readonly IAppSettingsService m_appSettingsService;
        private readonly IMessenger m_messenger;
        private readonly IFileSystemService m_fileSystemService;
        private readonly IViewModelFactory m_projectSettingsViewModelFactory;
        private readonly IAdvancedSettingsViewModelFactory m_advancedSettingsViewModelFactory;
        private readonly IGlobalSettingsViewModelFactory m_globalSettingsViewModelFactory;
        private readonly IProjectSettingsFactory m_projectSettingsFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:DialogViewModelFactory"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="appSettingsService"></param>
        /// <param name="messenger">The messenger.</param>
        /// <param name="fileSystemService">The file system service.</param>
        /// <param name="projectSettingsViewModelFactory"></param>
        /// <param name="advancedSettingsViewModelFactory"></param>
        /// <param name="globalSettingsViewModelFactory"></param>
        /// <param name="projectSettingsFactory"></param>
        public DialogViewModelFactory(
            IAppSettings settings,
            IAppSettingsService appSettingsService,
            IMessenger messenger,
            IFileSystemService fileSystemService,
            IViewModelFactory projectSettingsViewModelFactory,
            IAdvancedSettingsViewModelFactory advancedSettingsViewModelFactory,
            IGlobalSettingsViewModelFactory globalSettingsViewModelFactory,
            IProjectSettingsFactory projectSettingsFactory)
        {
            // Five of the eight arguments are checked. projectSettingsViewModelFactory,
            // advancedSettingsViewModelFactory and globalSettingsViewModelFactory are stored as
            // given, so a null there is not rejected here and is passed on unchanged to
            // DialogViewModel.
            if (settings == null)
                throw new ArgumentNullException("settings");
            if (appSettingsService == null)
                throw new ArgumentNullException("appSettingsService");
            if (messenger == null)
                throw new ArgumentNullException("messenger");
            if (fileSystemService == null)
                throw new ArgumentNullException("fileSystemService");
            if (projectSettingsFactory == null)
                throw new ArgumentNullException("projectSettingsFactory");

            // The fields are readonly, so these references stay fixed for the factory's whole
            // lifetime.
            m_settings = settings;
            m_appSettingsService = appSettingsService;
            m_messenger = messenger;
            m_fileSystemService = fileSystemService;
            m_projectSettingsViewModelFactory = projectSettingsViewModelFactory;
            m_advancedSettingsViewModelFactory = advancedSettingsViewModelFactory;
            m_globalSettingsViewModelFactory = globalSettingsViewModelFactory;
            m_projectSettingsFactory = projectSettingsFactory;
        }

        /// <summary>
        /// Creates a new <see cref="IDialogViewModel"/> instance.
        /// </summary>
        /// <returns>A new <see cref="IDialogViewModel"/> instance.</returns>
        public IDialogViewModel Create()
        {
            // Each call returns a new DialogViewModel built from the stored references. Anything
            // one dialog leaves behind reaches the next only through the shared services, such as
            // the settings service or the messenger.
            return new DialogViewModel (
                m_settings,
                m_appSettingsService,
                m_messenger,
                m_fileSystemService,
                m_projectSettingsViewModelFactory,
                m_advancedSettingsViewModelFactory,
                m_globalSettingsViewModelFactory,
                m_projectSettingsFactory);
        }
    }
}
