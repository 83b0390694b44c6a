/*
 * Builds GlobalSettingsViewModel instances from a dialog service and app settings, which are
 * null-checked and stored once. Each Create returns a new view model that snapshots the settings'
 * values at that moment.
 */
using System;
using DorroZa.DataAccess.Settings;
using DorroZa.Gui.ViewModels.Dialogs;

namespace DorroZa.Gui.ViewModels.Dialogs.ApplicationSettings
{
    public class GlobalSettingsViewModelFactory : IGlobalSettingsViewModelFactory
    {
        private readonly IDialogService m_dialogService;
        private readonly IAppSettings m_appSettings;

        public GlobalSettingsViewModelFactory(
            IDialogService dialogService,
            IAppSettings appSettings)
        {
            if (dialogService == null) throw new ArgumentNullException("dialogService");
            if (appSettings == null) throw new ArgumentNullException("appSettings");
            m_dialogService = dialogService;
            m_appSettings = appSettings;
        }

        public IGlobalSettingsViewModel Create()
        {
            return new GlobalSettingsViewModel(
                m_dialogService, m_appSettings);
        }
    }
}
