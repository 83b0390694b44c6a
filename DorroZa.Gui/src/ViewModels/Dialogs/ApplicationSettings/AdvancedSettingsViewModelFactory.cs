using System;
using DorroZa.Common;
using DorroZa.DataAccess.Settings;

namespace DorroZa.Gui.ViewModels.Dialogs.ApplicationSettings
{
    /// <summary>
    /// Creates a new advanced settings view model on each call, loaded from the current app
    /// settings.
    /// </summary>
    public class AdvancedSettingsViewModelFactory : IAdvancedSettingsViewModelFactory
    {
        private readonly IAppSettings m_appSettings;
        private readonly IRuntimeEnvironment m_runtimeEnvironment;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdvancedSettingsViewModelFactory"/> class.
        /// </summary>
        /// <param name="appSettings"></param>
        /// <param name="runtimeEnvironment"></param>
        public AdvancedSettingsViewModelFactory(
            IAppSettings appSettings,
            IRuntimeEnvironment runtimeEnvironment)
        {
            if (appSettings == null)
                throw new ArgumentNullException("appSettings");
            if (runtimeEnvironment == null)
                throw new ArgumentNullException("runtimeEnvironment");

            m_appSettings = appSettings;
            m_runtimeEnvironment = runtimeEnvironment;
        }

        /// <summary>
        /// Creates a new IAdvancedSettingsViewModel instance.
        /// </summary>
        /// <returns>A new IAdvancedSettingsViewModel instance.</returns>
        public IAdvancedSettingsViewModel Create()
        {
            return new AdvancedSettingsViewModel(m_appSettings, m_runtimeEnvironment);
        }
    }
}
