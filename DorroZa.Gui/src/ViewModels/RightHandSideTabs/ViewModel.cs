/*
 * Collects the view models behind the right-hand tabs. Five are passed in ready-made and exposed
 * unchanged. The CLI view model is built by its factory on first read of Cli. ShowCli is true only
 * when the advanced-user setting and the experimental-features switch are both on. Only changes to
 * the setting raise a property-changed notification.
 */
using System;
using DorroZa.DataAccess.Settings;
using IBasicSetupViewModel = DorroZa.Gui.ViewModels.RightHandSideTabs.BasicSetup.IViewModel;
using ICliViewModel = DorroZa.Gui.ViewModels.RightHandSideTabs.Cli.IViewModel;
using ICliViewModelFactory = DorroZa.Gui.ViewModels.RightHandSideTabs.Cli.IViewModelFactory;
using IConfigurationViewModel = DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.IViewModel;
using IFirmwareUpgradeViewModel = DorroZa.Gui.ViewModels.RightHandSideTabs.FirmwareUpgrade.IViewModel;
using ISelectedDeviceViewModel = DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice.IViewModel;
using ISecurityViewModel = DorroZa.Gui.ViewModels.RightHandSideTabs.Security.IViewModel;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs
{
    public class ViewModel : WeViewModelBase, IViewModel
    {
        readonly IAppSettings m_appSettings;
        readonly Lazy<ICliViewModel> m_cli;
        readonly ICommandLineSwitches m_commandLineSwitches;

        public ViewModel(
            ISelectedDeviceViewModel selectedDeviceViewModel,
            IBasicSetupViewModel basicSetup,
            IFirmwareUpgradeViewModel firmwareUpgrade,
            IConfigurationViewModel configuration,
            ISecurityViewModel security,
            ICliViewModelFactory cliViewModelFactory,
            IAppSettings appSettings,
            ICommandLineSwitches commandLineSwitches)
        {
            if (selectedDeviceViewModel == null) throw new ArgumentNullException(nameof(selectedDeviceViewModel));
            if (basicSetup == null) throw new ArgumentNullException(nameof(basicSetup));
            if (firmwareUpgrade == null) throw new ArgumentNullException(nameof(firmwareUpgrade));
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));
            if (security == null) throw new ArgumentNullException(nameof(security));
            if (cliViewModelFactory == null) throw new ArgumentNullException(nameof(cliViewModelFactory));
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));
            if (commandLineSwitches == null) throw new ArgumentNullException(nameof(commandLineSwitches));

            SelectedDevice = selectedDeviceViewModel;
            BasicSetup = basicSetup;
            FirmwareUpgrade = firmwareUpgrade;
            Configuration = configuration;
            Security = security;

            m_appSettings = appSettings;
            m_commandLineSwitches = commandLineSwitches;

            // Bindings to ShowCli re-read it when the advanced-user setting changes; the
            // command-line switch is not observed.
            m_appSettings.ShowUserInterfaceForAdvancedUsersChanged += () => RaisePropertyChanged(() => ShowCli);
            // The factory runs on the first read of Cli, not at construction; Lazy caches that
            // result for later reads.
            m_cli = new Lazy<ICliViewModel>(cliViewModelFactory.Create);

        }

        public ISelectedDeviceViewModel SelectedDevice { get; }

        public IBasicSetupViewModel BasicSetup { get; }

        public IFirmwareUpgradeViewModel FirmwareUpgrade { get; }

        public IConfigurationViewModel Configuration { get; }

        public ISecurityViewModel Security { get; }

        public ICliViewModel Cli => m_cli.Value;

        /// <summary>
        /// Both conditions must hold; if either one is false, the CLI stays hidden.
        /// </summary>
        public bool ShowCli => m_appSettings.ShowUserInterfaceForAdvancedUsers && m_commandLineSwitches.ExperimentalFeatures;
    }
}
