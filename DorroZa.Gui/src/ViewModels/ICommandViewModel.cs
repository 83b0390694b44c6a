/*
 * Backs the main command area. It covers network adapter choice, updates by ICMP address range or
 * by SD/mDNS, batch refresh of all or selected devices, and project new, open, save, recent,
 * password and template commands. It also covers settings, help, undo and redo, reports, the mode
 * switch, simulator export and cancelling operations. Three plain Do methods sit beside commands
 * with matching names and can be called directly.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using DorroZa.Reports;

namespace DorroZa.Gui.ViewModels
{
    public interface ICommandViewModel
    {
        ObservableCollection<NetworkAdapterViewModel> LocalInterfaces { get; }

        NetworkAdapterViewModel SelectedInterface { get; set; }

        int SelectedPanelIndex { get; set; }

        ICommand Update { get; }

        ICommand UpdateWithIcmp { get; }

        ICommand UpdateWithSdMdns { get; }

        ICommand IcmpStartAddressLostFocus { get; }

        /// <summary>
        /// The ICMP start and end addresses are plain strings, so they hold typed text rather than
        /// parsed addresses.
        /// </summary>
        string IcmpStartAddress { get; set; }

        string IcmpEndAddress { get; set; }

        ICommand RefreshNetworkAdapters { get; }

        ICommand BatchRefresh { get; }

        ICommand BatchRefreshSelected { get; }

        bool IsIdle { get; }

        ICommand ShowSettings { get; }

        ICommand ShowAbout { get; }

        ICommand CancelOperations { get; }

        ICommand ImportDevices { get; }

        ICommand SaveProject { get; }

        ICommand SaveProjectAs { get; }

        ICommand NewProject { get; }

        ICommand OpenProject { get; }

        ICommand ProjectSettings { get; }

        ICommand ProjectPassword { get; }

        ICommand DeviceAccessSettings { get; }

        ICommand ShdslReachCalculator { get; }

        ICommand ExitApplication { get; }

        bool HasUsersGuide { get; }

        ICommand ShowUsersGuide { get; }

        ObservableCollection<IRecentProjectViewModel> RecentProjects { get; }

        ICommand OpenRecentProject { get; }

        ICommand ConfigManager { get; }

        /// <summary>
        /// The plain-method counterpart of the IcmpStartAddressLostFocus command.
        /// </summary>
        void DoIcmpStartAddressLostFocus();

        void DoBatchRefresh();

        void DoProjectPassword();

        ISearchViewModel Search { get; }

        ICommand Undo { get; }

        ICommand Redo { get; }

        System.Collections.Generic.IEnumerable<IReport> Reports { get; }

        ICommand RunReport { get; }

        ICommand ExportProjectTemplate { get; }

        ICommand BuildNetworkFromProjectTemplate { get; }

        ICommand SwitchMode { get; }

        ICommand ExportSimulatorDefinition { get; }
    }
}
