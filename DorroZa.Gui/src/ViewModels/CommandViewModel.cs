/*
 * Binds the main window's commands and state to project, discovery and device services. The
 * constructor checks and stores the injected services, seeds the adapter list, ICMP range and
 * recent projects from app settings, and subscribes to project, selection, cancellation and
 * idle-state events. Scans and SNMP refreshes run through m_networkWideTaskRunner. Its IsIdle
 * value enables or disables most commands, and the follow-up on each scan or refresh task runs on
 * the UI task scheduler. m_project holds the open project. Most ICommand properties build a new
 * RelayCommand on every get. Only BatchRefresh and CancelOperations are kept in fields, so they
 * can raise CanExecuteChanged when the idle state changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;

using log4net;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;

using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Discovery;
using DorroZa.ApplicationServices.ProjectTemplates.Export;
using DorroZa.ApplicationServices.Reports;
using DorroZa.ApplicationServices.Snmp;
using DorroZa.ApplicationServices.Tagging;

using DorroZa.Common;
using DorroZa.Reports;
using DorroZa.Services;

using DorroZa.Gui.Messages;
using DorroZa.Gui.Wizard;
using DorroZa.Gui.Wizard.ProjectTemplates.Export;
using DorroZa.Gui.Wizard.ProjectTemplates.NetworkBuilder;

using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;

using DorroZa.Gui.ViewModels.Common;
using DorroZa.Gui.ViewModels.Dialogs.About;
using DorroZa.Gui.ViewModels.Dialogs.ApplicationSettings;
using DorroZa.Gui.ViewModels.Dialogs.ConfigManager;
using DorroZa.Gui.ViewModels.Dialogs.DeviceAccess;
using DorroZa.Gui.ViewModels.Dialogs.DeviceImport;
using DorroZa.Gui.ViewModels.Dialogs.PasswordConfig;
using DorroZa.Gui.ViewModels.Dialogs.ProjectSettings;
using DorroZa.Gui.ViewModels.Dialogs.ShdslReachCalc;

using DataAccessAppSettings = DorroZa.DataAccess.Settings.IAppSettings;
using SimulatorExport = DorroZa.Simulator.ISimulatorExporter;
using IViewModelFactory = DorroZa.Gui.Wizard.IViewModelFactory;

namespace DorroZa.Gui.ViewModels
{
    /// <summary>
    /// Also implements IDataErrorInfo so that the two ICMP address text fields can show a
    /// validation message through the string indexer below.
    /// </summary>
    public class CommandViewModel : WeViewModelBase, IDataErrorInfo, ICommandViewModel
    {
        readonly IGlobalState m_globalState;
        readonly IDialogService m_dialogService;
        readonly DataAccessAppSettings m_appSettings;
        readonly IMessenger m_messenger;
        readonly ILog m_log;
        readonly VendorBranding.IVendor m_vendor;
        readonly IApplicationControl m_applicationControl;
        readonly IStandardOperations m_standardOperations;
        readonly ISelectionService m_selectionService;
        readonly DorroZa.Gui.ViewModels.Dialogs.DeviceImport.IDialogViewModelFactory m_deviceImportViewModelFactory;
        readonly IFileSystemService m_fileSystemService;
        readonly IShellOperations m_shellOperations;
        readonly IRunningCommands m_runningCommands;
        readonly IFilePathTransformer m_filePathTransformer;
        readonly DorroZa.ApplicationServices.Discovery.IService m_discoveryService;
        readonly DorroZa.ApplicationServices.Snmp.IService m_snmpService;
        readonly IGuiActionExecutor m_guiActionExecutor;
        readonly DorroZa.ApplicationServices.Reports.IService m_reportsService;
        readonly IRecentProjectViewModelFactory m_recentProjectViewModelFactory;
        readonly DorroZa.Gui.ViewModels.Dialogs.ConfigManager.IDialogViewModelFactory m_configManagerDialogViewModelFactory;
        readonly DorroZa.Gui.ViewModels.Dialogs.About.IDialogViewModelFactory m_aboutDialogViewModelFactory;
        readonly DorroZa.Gui.ViewModels.Dialogs.DeviceAccess.IDialogViewModelFactory m_deviceAccessSettingsDialogViewModelFactory;
        readonly DorroZa.Gui.ViewModels.Dialogs.ProjectSettings.IDialogViewModelFactory m_projectSettingsDialogViewModelFactory;
        readonly DorroZa.Gui.ViewModels.Dialogs.PasswordConfig.IDialogViewModelFactory m_passwordConfigDialogViewModelFactory;
        readonly DorroZa.Gui.ViewModels.Dialogs.ApplicationSettings.IDialogViewModelFactory m_settingsDialogViewModelFactory;
        readonly DorroZa.Gui.ViewModels.Dialogs.ShdslReachCalc.IDialogViewModelFactory m_shdslReachDialogViewModelFactory;
        readonly ILocalInterface m_localInterfaceService;
        readonly ILocalInterfaceSelection m_localInterfaceSelection;
        readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        readonly IActionManager m_actionManager;
        readonly DorroZa.ApplicationServices.ProjectTemplates.Export.IService m_projectTemplateExportService;
        readonly IViewModelFactory m_wizardViewModelFactory;
        readonly IWinPcapService m_winPcapService;
        readonly DorroZa.Gui.Wizard.ProjectTemplates.Export.IPageWorkFlowFactory m_exportPageWorkFlowFactory;
        readonly DorroZa.Gui.Wizard.ProjectTemplates.NetworkBuilder.IPageWorkFlowFactory m_networkBuilderPageWorkFlowFactory;
        readonly INetworkWideTaskRunner m_networkWideTaskRunner;
        readonly IReportViewer m_reportViewer;
        readonly ISimulationQuery m_simulationQuery;
        readonly ICommandLineSwitches m_commandLineSwitches;
        readonly SimulatorExport m_simulatorExporter;

        /// <summary>
        /// The adapter whose first CIDR address is copied into m_localInterfaceSelection. It is
        /// null only when no local adapter was found.
        /// </summary>
        NetworkAdapterViewModel m_selectedInterface;
        /// <summary>
        /// The project the commands act on. The constructor sets it from the global state, and
        /// OnProjectChanged replaces it afterwards. Several predicates check it for null before
        /// use.
        /// </summary>
        IProject m_project;
        readonly RelayCommand m_batchRefresh;
        readonly RelayCommand m_cancelOperations;
        /// <summary>
        /// Holds the user's text, trimmed by the setter. It is not a parsed address, so it can be
        /// empty or invalid until DoUpdateWithIcmp validates it.
        /// </summary>
        string m_icmpStartAddress;
        string m_icmpEndAddress;
        int m_selectedPanelIndex;
        /// <summary>
        /// Null until HasUsersGuide is first read. After that it caches the result of the file
        /// check.
        /// </summary>
        bool? m_hasUsersGuide;
        /// <summary>
        /// Replaced as a whole by UpdateRecentProjects, never edited in place from outside.
        /// </summary>
        ObservableCollection<IRecentProjectViewModel> m_recentProjects;

        /// <summary>
        /// Every argument must be non-null. The checks run in parameter order, so the
        /// ArgumentNullException names the first null argument, and no field is assigned before all
        /// checks pass.
        /// </summary>
        public CommandViewModel(IGlobalState globalState,
                                IDialogService dialogService,
                                DataAccessAppSettings appSettings,
                                VendorBranding.IVendor vendor,
                                IMessenger messenger,
                                ILog log,
                                IApplicationControl applicationControl,
                                IStandardOperations standardOperations,
                                ISelectionService selectionService,
                                DorroZa.Gui.ViewModels.Dialogs.DeviceImport.IDialogViewModelFactory deviceImportViewModelFactory,
                                IFileSystemService fileSystemService,
                                IShellOperations shellOperations,
                                IRunningCommands runningCommands,
                                IFilePathTransformer filePathTransformer,
                                DorroZa.ApplicationServices.Discovery.IService discoveryService,
                                DorroZa.ApplicationServices.Snmp.IService snmpService,
                                IRecentProjectViewModelFactory recentProjectViewModelFactory,
                                DorroZa.Gui.ViewModels.Dialogs.ConfigManager.IDialogViewModelFactory configManagerDialogViewModelFactory,
                                DorroZa.Gui.ViewModels.Dialogs.About.IDialogViewModelFactory aboutDialogViewModelFactory,
                                DorroZa.Gui.ViewModels.Dialogs.DeviceAccess.IDialogViewModelFactory deviceAccessSettingsDialogViewModelFactory,
                                DorroZa.Gui.ViewModels.Dialogs.ProjectSettings.IDialogViewModelFactory projectSettingsDialogViewModelFactory,
                                DorroZa.Gui.ViewModels.Dialogs.PasswordConfig.IDialogViewModelFactory passwordConfigDialogViewModelFactory,
                                DorroZa.Gui.ViewModels.Dialogs.ApplicationSettings.IDialogViewModelFactory settingsDialogViewModelFactory,
                                ISearchViewModel searchViewModel,
                                DorroZa.Gui.ViewModels.Dialogs.ShdslReachCalc.IDialogViewModelFactory shdslReachDialogViewModelFactory,
                                ILocalInterface localInterfaceService,
                                ILocalInterfaceSelection localInterfaceSelection,
                                IUIThreadSynchronizer uiThreadSynchronizer,
                                IActionManager actionManager,
                                IGuiActionExecutor guiActionExecutor,
                                ICommandRunnerService commandRunnerService,
                                DorroZa.ApplicationServices.Reports.IService reportsService,
                                DorroZa.ApplicationServices.ProjectTemplates.Export.IService projectTemplateExportService,
                                IViewModelFactory wizardViewModelFactory,
                                IWinPcapService winPcapService,
                                DorroZa.Gui.Wizard.ProjectTemplates.Export.IPageWorkFlowFactory exportPageWorkFlowFactory,
                                DorroZa.Gui.Wizard.ProjectTemplates.NetworkBuilder.IPageWorkFlowFactory networkBuilderPageWorkFlowFactory,
                                IReportViewer reportViewer,
                                ISimulationQuery simulationQuery,
                                ICommandLineSwitches commandLineSwitches,
                                SimulatorExport simulatorExporter,
                                INetworkWideTaskRunner networkWideTaskRunner)
        {
            if (globalState == null) throw new ArgumentNullException(nameof(globalState));
            if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));
            if (vendor == null) throw new ArgumentNullException(nameof(vendor));
            if (messenger == null) throw new ArgumentNullException(nameof(messenger));
            if (log == null) throw new ArgumentNullException(nameof(log));
            if (applicationControl == null) throw new ArgumentNullException(nameof(applicationControl));
            if (standardOperations == null) throw new ArgumentNullException(nameof(standardOperations));
            if (selectionService == null) throw new ArgumentNullException(nameof(selectionService));
            if (deviceImportViewModelFactory == null) throw new ArgumentNullException(nameof(deviceImportViewModelFactory));
            if (fileSystemService == null) throw new ArgumentNullException(nameof(fileSystemService));
            if (shellOperations == null) throw new ArgumentNullException(nameof(shellOperations));
            if (runningCommands == null) throw new ArgumentNullException(nameof(runningCommands));
            if (filePathTransformer == null) throw new ArgumentNullException(nameof(filePathTransformer));
            if (discoveryService == null) throw new ArgumentNullException(nameof(discoveryService));
            if (snmpService == null) throw new ArgumentNullException(nameof(snmpService));
            if (recentProjectViewModelFactory == null) throw new ArgumentNullException(nameof(recentProjectViewModelFactory));
            if (configManagerDialogViewModelFactory == null) throw new ArgumentNullException(nameof(configManagerDialogViewModelFactory));
            if (aboutDialogViewModelFactory == null) throw new ArgumentNullException(nameof(aboutDialogViewModelFactory));
            if (deviceAccessSettingsDialogViewModelFactory == null) throw new ArgumentNullException(nameof(deviceAccessSettingsDialogViewModelFactory));
            if (projectSettingsDialogViewModelFactory == null) throw new ArgumentNullException(nameof(projectSettingsDialogViewModelFactory));
            if (passwordConfigDialogViewModelFactory == null) throw new ArgumentNullException(nameof(passwordConfigDialogViewModelFactory));
            if (settingsDialogViewModelFactory == null) throw new ArgumentNullException(nameof(settingsDialogViewModelFactory));
            if (searchViewModel == null) throw new ArgumentNullException(nameof(searchViewModel));
            if (shdslReachDialogViewModelFactory == null) throw new ArgumentNullException(nameof(shdslReachDialogViewModelFactory));
            if (localInterfaceService == null) throw new ArgumentNullException(nameof(localInterfaceService));
            if (localInterfaceSelection == null) throw new ArgumentNullException(nameof(localInterfaceSelection));
            if (uiThreadSynchronizer == null) throw new ArgumentNullException(nameof(uiThreadSynchronizer));
            if (actionManager == null) throw new ArgumentNullException(nameof(actionManager));
            if (guiActionExecutor == null) throw new ArgumentNullException(nameof(guiActionExecutor));
            if (commandRunnerService == null) throw new ArgumentNullException(nameof(commandRunnerService));
            if (reportsService == null) throw new ArgumentNullException(nameof(reportsService));
            if (projectTemplateExportService == null) throw new ArgumentNullException(nameof(projectTemplateExportService));
            if (wizardViewModelFactory == null) throw new ArgumentNullException(nameof(wizardViewModelFactory));
            if (winPcapService == null) throw new ArgumentNullException(nameof(winPcapService));
            if (exportPageWorkFlowFactory == null) throw new ArgumentNullException(nameof(exportPageWorkFlowFactory));
            if (networkBuilderPageWorkFlowFactory == null) throw new ArgumentNullException(nameof(networkBuilderPageWorkFlowFactory));
            if (reportViewer == null) throw new ArgumentNullException(nameof(reportViewer));
            if (simulationQuery == null) throw new ArgumentNullException(nameof(simulationQuery));
            if (commandLineSwitches == null) throw new ArgumentNullException(nameof(commandLineSwitches));
            if (simulatorExporter == null) throw new ArgumentNullException(nameof(simulatorExporter));
            if (networkWideTaskRunner == null) throw new ArgumentNullException(nameof(networkWideTaskRunner));

            m_globalState = globalState;
            m_dialogService = dialogService;
            m_appSettings = appSettings;
            m_vendor = vendor;
            m_messenger = messenger;
            m_log = log;
            m_applicationControl = applicationControl;
            m_standardOperations = standardOperations;
            m_selectionService = selectionService;
            m_deviceImportViewModelFactory = deviceImportViewModelFactory;
            m_fileSystemService = fileSystemService;
            m_shellOperations = shellOperations;
            m_runningCommands = runningCommands;
            m_filePathTransformer = filePathTransformer;
            m_discoveryService = discoveryService;
            m_snmpService = snmpService;
            m_recentProjectViewModelFactory = recentProjectViewModelFactory;
            m_configManagerDialogViewModelFactory = configManagerDialogViewModelFactory;
            m_aboutDialogViewModelFactory = aboutDialogViewModelFactory;
            m_deviceAccessSettingsDialogViewModelFactory = deviceAccessSettingsDialogViewModelFactory;
            m_projectSettingsDialogViewModelFactory = projectSettingsDialogViewModelFactory;
            m_passwordConfigDialogViewModelFactory = passwordConfigDialogViewModelFactory;
            m_settingsDialogViewModelFactory = settingsDialogViewModelFactory;
            m_projectTemplateExportService = projectTemplateExportService;
            m_wizardViewModelFactory = wizardViewModelFactory;
            m_winPcapService = winPcapService;
            m_exportPageWorkFlowFactory = exportPageWorkFlowFactory;
            m_networkBuilderPageWorkFlowFactory = networkBuilderPageWorkFlowFactory;
            m_reportViewer = reportViewer;
            m_simulationQuery = simulationQuery;
            m_commandLineSwitches = commandLineSwitches;
            m_simulatorExporter = simulatorExporter;
            m_networkWideTaskRunner = networkWideTaskRunner;

            Search = searchViewModel;
            m_shdslReachDialogViewModelFactory = shdslReachDialogViewModelFactory;
            m_localInterfaceService = localInterfaceService;
            m_localInterfaceSelection = localInterfaceSelection;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
            m_actionManager = actionManager;
            m_guiActionExecutor = guiActionExecutor;
            m_reportsService = reportsService;

            // The batch refresh command is built once and kept, so the IsIdleChanged handler below
            // can raise CanExecuteChanged on it. The predicate reads m_project and returns false
            // when no project is open.
            m_batchRefresh = new RelayCommand(DoBatchRefresh, () => IsIdle && m_project != null && m_project.PhysicalNetwork.Nodes.Any());

            // Fills RecentProjects from the stored list, so the menu has entries before the view
            // first binds.
            UpdateRecentProjects();

            // The collection must exist before DoRefreshNetworkAdapters, which builds a dictionary
            // from its current items and then adds to it. The selection loop below also reads it.
            LocalInterfaces = new ObservableCollection<NetworkAdapterViewModel>();
            DoRefreshNetworkAdapters();

            // The handler is attached before the current project is read, so a project change
            // cannot fall between the read and the subscription. The batch refresh predicate
            // depends on m_project from here on.
            globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
            m_project = globalState.CurrentlyOpenProject;

            // Goes through the setter, but the field already holds 0, so the equality check
            // returns early and no change is raised.
            SelectedPanelIndex = 0;

            // A missing stored address becomes an empty string rather than null, so the text boxes
            // start blank after a first run.
            m_icmpStartAddress = appSettings.LastIcmpScanRangeStart?.ToString() ?? "";
            m_icmpEndAddress = appSettings.LastIcmpScanRangeEnd?.ToString() ?? "";

            if (appSettings.LastBaseIPAddress != null)
            {
                foreach (var kv in LocalInterfaces)
                {
                    if (kv.Model.CidrAddresses.Any(addr => addr.IpAddress.Equals(appSettings.LastBaseIPAddress)))
                    {
                        // Assigns the field directly rather than the property, so no
                        // PropertyChanged is raised while the object is still being built.
                        m_selectedInterface = kv;
                        break;
                    }
                }
            }
            // Falls back to the first adapter when no stored address matches or none was stored.
            // The field stays null if there are no adapters.
            if (m_selectedInterface == null) m_selectedInterface = LocalInterfaces.FirstOrDefault();
            // Requires the chosen adapter to list at least one CIDR address, because First()
            // throws on an empty sequence. The setter below has the same requirement.
            if (m_selectedInterface != null) m_localInterfaceSelection.CurrentInterfaceAddress = m_selectedInterface.Model.CidrAddresses.First();

            // Save results arrive as messages, and ProjectSaveCompleted shows only the failures.
            m_messenger.Register<ProjectSavedMessage>(this, ProjectSaveCompleted);

            // Kept in a field so both OnHasCancellableCommandChanged and the idle handler can
            // raise CanExecuteChanged on the same instance the view is bound to.
            m_cancelOperations = new RelayCommand(DoCancelOperations, CanCancelOperations);
            m_runningCommands.HasCancellableCommandChanged += OnHasCancellableCommandChanged;

            // Selection changes must re-raise BatchRefreshSelected, because its predicate reads
            // the current selection.
            m_selectionService.SelectedNetworkNodesChanged += OnSelectionChanged;

            // Raised when network-wide work starts or ends. It notifies the IsIdle binding and
            // re-queries the two cached commands. Commands built fresh on each get are not
            // refreshed by this handler.
            networkWideTaskRunner.IsIdleChanged += () =>
                                                   {
                                                       this.RaisePropertyChanged(() => IsIdle);
                                                       m_batchRefresh.RaiseCanExecuteChanged();
                                                       m_cancelOperations.RaiseCanExecuteChanged();
                                                   };
        }

        /// <summary>
        /// Only swaps the reference. It raises no property or command change itself.
        /// </summary>
        void OnProjectChanged(IProject project)
        {
            m_project = project;
        }

        /// <summary>
        /// An empty string reports no error for the object as a whole, so only the per-property
        /// errors from the indexer are shown.
        /// </summary>
        public string Error => "";
        /// <summary>
        /// Returns null when the named property is valid, and also for any name other than the two
        /// ICMP fields. The ICMP setters raise a change named "Item" so the binding asks again.
        /// </summary>
        public string this[string name]
        {
            get
            {
                string result = null;
                switch (name)
                {
                    case nameof(IcmpStartAddress):
                        if (!DorroZaValidate.IPAddressString(IcmpStartAddress, true))
                        {
                            result = "Invalid IP Address.";
                        }
                        break;

                    case nameof(IcmpEndAddress):
                        if (!DorroZaValidate.IPAddressString(IcmpEndAddress, true))
                        {
                            result = "Invalid IP Address.";
                        }
                        break;
                }
                return result;
            }
        }

        /// <summary>
        /// Runs on the UI scheduler as the follow-up to each discovery scan. A warning is shown
        /// only when the task completed normally with zero nodes. For example, with a vendor name
        /// V, an empty result shows "No V devices found." A faulted or cancelled scan falls through
        /// with no message from here.
        /// </summary>
        void HandleScanResults(Task<IReadOnlyList<INetworkNode>> scanTask)
        {
            if (scanTask.Status == TaskStatus.RanToCompletion)
            {
                if (scanTask.Result.Count < 1)
                {
                    string message = string.Format("No {0} devices found.\r\nPlease check your network settings.",
                                   m_vendor.VendorName);
                    m_dialogService.MessageBox(message,
                                              "Warning",
                                              System.Windows.MessageBoxButton.OK,
                                              System.Windows.MessageBoxImage.Exclamation);
                }
            }
        }

        /// <summary>
        /// Updated in place by DoRefreshNetworkAdapters, so the view's binding to the collection
        /// instance stays valid.
        /// </summary>
        public ObservableCollection<NetworkAdapterViewModel> LocalInterfaces { get; }

        public NetworkAdapterViewModel SelectedInterface
        {
            get
            {
                return m_selectedInterface;
            }
            set
            {
                // Equals here compares view model references. DoRefreshNetworkAdapters replaces
                // changed adapters with new view models, so those count as different values.
                if (Equals(m_selectedInterface, value)) return;
                m_selectedInterface = value;
                // Raises a change for the Update command as well, because its predicate reads
                // SelectedInterface and the getter builds a fresh command.
                RaisePropertyChanged("Update");
                RaisePropertyChanged(nameof(SelectedInterface));
                // Setting null keeps the previously stored interface address rather than clearing
                // it.
                if (value != null) m_localInterfaceSelection.CurrentInterfaceAddress = value.Model.CidrAddresses.First();
            }
        }

        public int SelectedPanelIndex
        {
            get { return m_selectedPanelIndex; }
            set
            {
                if (m_selectedPanelIndex == value) return;
                m_selectedPanelIndex = value;
                RaisePropertyChanged(nameof(SelectedPanelIndex));
            }
        }

        /// <summary>
        /// A new command on every get. It is enabled only while no network-wide task runs and an
        /// adapter is selected.
        /// </summary>
        public ICommand Update
        {
            get
            {
                return new RelayCommand(DoUpdateWithIpConfig,
                                        () =>
                                        IsIdle && SelectedInterface != null);
            }
        }

        /// <summary>
        /// Stores the adapter's first address so the constructor can select the same adapter on the
        /// next start. The scan itself reads SelectedInterface again when the task runner calls the
        /// lambda, and it uses the same first CIDR address.
        /// </summary>
        void DoUpdateWithIpConfig()
        {
            m_appSettings.LastBaseIPAddress = m_selectedInterface.Model.CidrAddresses.First().IpAddress;
            m_guiActionExecutor.ExecuteSafely("IP config scan failed",
                                             () =>
                                             {
                                                 // The runner supplies the cancellation token.
                                                 // HandleScanResults is attached with the UI task
                                                 // scheduler, so the empty-result dialog is shown on
                                                 // the UI thread.
                                                 m_networkWideTaskRunner.Run(cancellationToken => m_discoveryService.ScanIpConfig(m_project.PhysicalNetwork, SelectedInterface.Model.CidrAddresses.First(), cancellationToken))
                                                                        .ContinueWith(HandleScanResults,
                                                                                      m_uiThreadSynchronizer.UITaskScheduler);
                                             });
        }

        /// <summary>
        /// Enabled only when idle and both text fields parse as addresses. The ICMP setters raise a
        /// change for this property so the view fetches a command with the new state.
        /// </summary>
        public ICommand UpdateWithIcmp
        {
            get
            {
                return new RelayCommand(DoUpdateWithIcmp,
                                        () => IsIdle
                                              && DorroZaValidate.IPAddressString(IcmpStartAddress)
                                              && DorroZaValidate.IPAddressString(IcmpEndAddress));
            }
        }

        public ICommand UpdateWithSdMdns
        {
            get
            {
                return new RelayCommand(DoUpdateWithSdMdns,
                                        CanUpdateWithSdMdns);
            }
        }

        /// <summary>
        /// Same flow as the IP config scan, but it needs no adapter or address range, only the
        /// project's physical network.
        /// </summary>
        void DoUpdateWithSdMdns()
        {
            m_guiActionExecutor.ExecuteSafely("SD/MDNS scan failed",
                                             () =>
                                             {
                                                 m_networkWideTaskRunner.Run(cancellationToken => m_discoveryService.ScanMdns(m_project.PhysicalNetwork, cancellationToken))
                                                                        .ContinueWith(HandleScanResults,
                                                                                      m_uiThreadSynchronizer.UITaskScheduler);
                                             });
        }

        /// <summary>
        /// Kept separate from the command getter, but it checks only the idle state.
        /// </summary>
        bool CanUpdateWithSdMdns()
        {
            return IsIdle;
        }

        /// <summary>
        /// Bound to the focus-loss event of the start field.
        /// </summary>
        public ICommand IcmpStartAddressLostFocus => new RelayCommand(DoIcmpStartAddressLostFocus);

        public void DoIcmpStartAddressLostFocus()
        {
            IcmpEndAddress = m_icmpStartAddress;
        }

        public string IcmpStartAddress
        {
            get { return m_icmpStartAddress; }
            set
            {
                if (string.Equals(m_icmpStartAddress, value, StringComparison.Ordinal)) return;
                // The null-conditional keeps a null input null instead of throwing.
                m_icmpStartAddress = value?.Trim();
                RaisePropertyChanged("Item");
                RaisePropertyChanged(nameof(UpdateWithIcmp));
                RaisePropertyChanged(nameof(IcmpStartAddress));
            }
        }

        public string IcmpEndAddress
        {
            get { return m_icmpEndAddress; }
            set
            {
                if (string.Equals(m_icmpEndAddress, value, StringComparison.Ordinal)) return;
                // Same trimming and null handling as the start address.
                m_icmpEndAddress = value?.Trim();
                RaisePropertyChanged("Item");
                RaisePropertyChanged(nameof(UpdateWithIcmp));
                RaisePropertyChanged(nameof(IcmpEndAddress));
            }
        }

        /// <summary>
        /// Checks both fields again rather than trusting the command predicate, so a direct call
        /// with invalid text does nothing. IPAddress.Parse below therefore only sees strings that
        /// passed validation.
        /// </summary>
        void DoUpdateWithIcmp()
        {
            if (DorroZaValidate.IPAddressString(IcmpStartAddress) && DorroZaValidate.IPAddressString(IcmpEndAddress))
            {
                IPAddress startAddress = IPAddress.Parse(IcmpStartAddress);
                IPAddress endAddress = IPAddress.Parse(IcmpEndAddress);
                // The range is saved before the confirmation prompt, so declining a large scan
                // still keeps the typed range for the next start.
                m_appSettings.LastIcmpScanRangeStart = startAddress;
                m_appSettings.LastIcmpScanRangeEnd = endAddress;
                IPAddressRange range = new IPAddressRange(startAddress, endAddress);
                uint rangeLen = range.Length;
                // Ranges whose Length is over 255 need confirmation. A Length of 255 scans at
                // once, while 256 shows the prompt with that count in the text.
                if (rangeLen > 255)
                {
                    string message = string.Format(
                        "You are about to scan {0} addresses, this may take a long time\r\nDo you wish to continue?", rangeLen);
                    // No is the default button, and any answer other than Yes, including closing
                    // the box, cancels the scan.
                    if (System.Windows.MessageBoxResult.Yes !=
                        m_dialogService.MessageBox(message,
                                                  "Confirm",
                                                  System.Windows.MessageBoxButton.YesNo,
                                                  System.Windows.MessageBoxResult.No,
                                                  System.Windows.MessageBoxImage.Exclamation)) return;
                }
                // The range captured here is the one that was confirmed, not a later edit of the
                // text fields.
                m_guiActionExecutor.ExecuteSafely("ICMP scan failed",
                              () =>
                              {
                                  m_networkWideTaskRunner.Run(cancellationToken => m_discoveryService.ScanIcmp(m_project.PhysicalNetwork, range, cancellationToken))
                                                         .ContinueWith(HandleScanResults,
                                                                       m_uiThreadSynchronizer.UITaskScheduler);
                              });
            }
        }

        public ICommand RefreshNetworkAdapters
        {
            get { return new RelayCommand(DoRefreshNetworkAdapters); }
        }

        /// <summary>
        /// Brings LocalInterfaces in line with the adapters found now, keyed by MAC address.
        /// Adapters with new MACs are added, missing MACs are removed, and adapters whose model no
        /// longer equals the new one are replaced at the same index. ToDictionary throws if two
        /// adapters in either list share a MAC address.
        /// </summary>
        void DoRefreshNetworkAdapters()
        {
            var newlyDetectedInterfaces = m_localInterfaceService.Enumerate()
                                                          .Select(@interface => new NetworkAdapter(@interface.Addresses, @interface.Name, @interface.AdapterDescription, @interface.Mac))
                                                          .ToDictionary(na => na.MacAddress, na => na);
            var oldInterfaces = LocalInterfaces.ToDictionary(na => na.Model.MacAddress, na => na);

            // Set differences on the MAC keys. For example, old {A, B} and new {B, C} give add {C}
            // and remove {A}, and B goes on to the update check.
            var interfacesToAdd = newlyDetectedInterfaces.Where(kvp => !oldInterfaces.ContainsKey(kvp.Key))
                                                         .Select(kvp => kvp.Value)
                                                         .ToArray();
            var interfacesToRemove = oldInterfaces.Where(kvp => !newlyDetectedInterfaces.ContainsKey(kvp.Key))
                                                  .Select(kvp => kvp.Value)
                                                  .ToArray();
            // A matching MAC counts as updated only when the model's Equals reports a difference,
            // so unchanged adapters keep their existing view models.
            var interfacesToUpdate = oldInterfaces.Where(kvp => newlyDetectedInterfaces.ContainsKey(kvp.Key)
                                                                && !Equals(kvp.Value.Model, newlyDetectedInterfaces[kvp.Key]))
                                                  .Select(kvp => new {Old = kvp.Value, New = newlyDetectedInterfaces[kvp.Key]})
                                                  .ToArray();

            // Additions are appended at the end. The removed and updated sets never share a MAC,
            // so IndexOf on an old view model still finds it after the removals.
            foreach (var na in interfacesToAdd) LocalInterfaces.Add(new NetworkAdapterViewModel(na));
            foreach (var na in interfacesToRemove) LocalInterfaces.Remove(na);
            foreach (var na in interfacesToUpdate) LocalInterfaces[LocalInterfaces.IndexOf(na.Old)] = new NetworkAdapterViewModel(na.New);
        }

        /// <summary>
        /// Returns the cached instance created in the constructor. Its predicate needs an open
        /// project with at least one node of any kind.
        /// </summary>
        public ICommand BatchRefresh => m_batchRefresh;

        /// <summary>
        /// Refreshes every device node that does not carry the Filter tag. Nodes that are not
        /// devices are skipped by OfType, so a network of only non-device nodes passes an empty
        /// list.
        /// </summary>
        public void DoBatchRefresh()
        {
            BatchRefreshImplementation(m_project.PhysicalNetwork.Nodes
                                                .OfType<IDeviceNode>()
                                                .Where(n => !n.GetAttachedObject<ITagHolder>().HasTag(CommonTags.Filter)));
        }

        /// <summary>
        /// True when the current selection contains at least one device node. Other node types do
        /// not count.
        /// </summary>
        bool HasAnySelectedDevice => m_selectionService.SelectedNetworkNodesAs<INetworkNode>()
                                                       .OfType<IDeviceNode>()
                                                       .Any();

        /// <summary>
        /// Rebuilt on each get. OnSelectionChanged raises a change for this property so the view
        /// fetches a command whose predicate sees the new selection.
        /// </summary>
        public ICommand BatchRefreshSelected => new RelayCommand(DoBatchRefreshSelected,
                                                                 () => IsIdle && HasAnySelectedDevice);

        void DoBatchRefreshSelected()
        {
            BatchRefreshImplementation(m_selectionService.SelectedNetworkNodesAs<INetworkNode>().OfType<IDeviceNode>());
        }

        /// <summary>
        /// Shared by the full refresh and the selection refresh.
        /// </summary>
        void BatchRefreshImplementation(IEnumerable<IDeviceNode> nodeSource)
        {
            // The source is enumerated once, so the same nodes are both reset below and passed to
            // the SNMP service, even if the selection query would give a different result later.
            List<IDeviceNode> nodeList = nodeSource.ToList();
            foreach (IDeviceNode node in nodeList)
            {
                // Only an Inaccessible state is reset to Unknown before the refresh. Other
                // states are kept, so a node that failed before is no longer shown as failed while
                // it is being retried.
                node.SNMPReachable = node.SNMPReachable == AccessibilityState.Inaccessible
                                         ? AccessibilityState.Unknown
                                         : node.SNMPReachable;
            }

            try
            {
                // The continuation is attached inside the lambda, so the runner tracks the refresh
                // together with its error handling. It runs on the UI scheduler and uses the same
                // token, so a cancelled refresh skips it and shows no dialog. The text uses the
                // AggregateException's own message.
                m_networkWideTaskRunner.Run(cancellationToken => m_snmpService.Refresh(m_project.PhysicalNetwork, nodeList, cancellationToken)
                                                               .ContinueWith(
                                                                   t =>
                                                                   {
                                                                       if (t.Exception != null)
                                                                           m_dialogService.MessageBox(
                                                                               string.Format("SNMP refresh failed\r\nDetails: {0}",
                                                                               t.Exception.Message),
                                                                               "Error",
                                                                               System.Windows.MessageBoxButton.OK,
                                                                               System.Windows.MessageBoxImage.Hand);
                                                                   },
                                                                   cancellationToken,
                                                                   TaskContinuationOptions.None,
                                                                   m_uiThreadSynchronizer.UITaskScheduler));
            }
            catch (Exception e)
            {
                // Only catches exceptions thrown while starting the run. These are logged without
                // a dialog, while failures of the refresh task itself reach the continuation
                // above.
                m_log.Error("Error executing SNMP refresh", e);
            }
        }

        /// <summary>
        /// The argument is not used. Any selection change only signals that BatchRefreshSelected
        /// must be fetched again.
        /// </summary>
        void OnSelectionChanged(IEnumerable<INetworkNode> @new)
        {
            this.RaisePropertyChanged(() => BatchRefreshSelected);
        }

        /// <summary>
        /// Read directly from the runner on each access. The constructor's IsIdleChanged handler
        /// raises the change for it.
        /// </summary>
        public bool IsIdle => m_networkWideTaskRunner.IsIdle;

        public ICommand ShowSettings => new RelayCommand(DoShowSettings);

        void DoShowSettings()
        {
            m_dialogService.ShowModal(m_settingsDialogViewModelFactory.Create());
        }

        public ICommand ShowAbout => new RelayCommand(DoShowAbout);

        void DoShowAbout()
        {
            m_dialogService.ShowModal(m_aboutDialogViewModelFactory.Create());
        }

        /// <summary>
        /// Save As needs only an idle runner, not unsaved changes.
        /// </summary>
        bool CanSaveProjectAs()
        {
            return m_networkWideTaskRunner.IsIdle;
        }

        bool CanSaveProject()
        {
            // Saving is disabled when no project is open. Otherwise it is enabled only when the
            // project has unsaved changes.
            return m_networkWideTaskRunner.IsIdle && m_project != null && m_project.IsDirty;
        }

        public ICommand CancelOperations => m_cancelOperations;

        /// <summary>
        /// Called when the running-commands service gains or loses a cancellable command, so the
        /// Cancel button updates.
        /// </summary>
        void OnHasCancellableCommandChanged(IRunningCommands runningCommands)
        {
            m_cancelOperations.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Nothing is cancelled unless the user confirms.
        /// </summary>
        void DoCancelOperations()
        {
            if (!m_standardOperations.QueryUserToContinueWith("Do you want to abort currently running operations?")) return;
            m_standardOperations.CancelOperations();
        }

        /// <summary>
        /// Enabled when either source of work can be stopped. This covers a cancellable command as
        /// well as a busy network-wide runner that has none.
        /// </summary>
        bool CanCancelOperations()
        {
            return m_runningCommands.HasCancellableCommand || !m_networkWideTaskRunner.IsIdle;
        }

        public ICommand ImportDevices
        {
            // A new command per get, enabled only while no network-wide task runs.
            get { return new RelayCommand(DoImportDevices, () => m_networkWideTaskRunner.IsIdle); }
        }

        /// <summary>
        /// Opens the import dialog modally and, after it closes, merges the imported nodes into the
        /// physical network. Only nodes that AddOrUpdateNode reports as newly added are collected,
        /// and each is cast to IDeviceNode.
        /// </summary>
        void DoImportDevices()
        {
            var deviceImportViewModel = m_deviceImportViewModelFactory.Create(m_project.PhysicalNetwork);
            m_dialogService.ShowModal(deviceImportViewModel);
            if (!deviceImportViewModel.HasImportedDevices) return;

            // Recorded before the merge. The view is panned to the new nodes only when the network
            // was empty, so an existing layout is not moved.
            var emptyBeforeImport = m_project.PhysicalNetwork.NodeCount == 0;
            // ToList forces the query, which performs the AddOrUpdateNode calls. Without it the
            // nodes would be merged only if something enumerated the result, and nothing would
            // when emptyBeforeImport is false.
            var addedNodes = deviceImportViewModel.ImportedDevices
                                                  .Select(node => m_project.PhysicalNetwork.AddOrUpdateNode(node, true))
                                                  .Where(result => result.NewNodeWasAdded)
                                                  .Select(result => (IDeviceNode) result.ResultingNode)
                                                  .ToList();
            if (emptyBeforeImport) m_messenger.Send(new PanToNodesRequestMessage(addedNodes));
        }

        public ICommand SaveProject
        {
            get { return new RelayCommand(DoSaveProject, CanSaveProject); }
        }

        /// <summary>
        /// The recent list is updated only after Save returns without throwing. A failure is logged
        /// and reported, and the recent projects stay as they were.
        /// </summary>
        void DoSaveProject()
        {
            try
            {
                m_standardOperations.Save();
                m_appSettings.AddRecentProjects(m_project.FileName);
                UpdateRecentProjects();
            }
            catch (Exception error)
            {
                m_log.Error("Failed to save project", error);
                m_dialogService.MessageBox("Failed to save project",
                                          "Error",
                                          MessageBoxButton.OK,
                                          MessageBoxImage.Hand);
            }
        }

        public ICommand SaveProjectAs
        {
            get { return new RelayCommand(DoSaveProjectAs, CanSaveProjectAs); }
        }

        void DoSaveProjectAs()
        {
            try
            {
                // The recent list is updated only when SaveAs returns true.
                if (m_standardOperations.SaveAs())
                {
                    m_appSettings.AddRecentProjects(m_project.FileName);
                    UpdateRecentProjects();
                }
            }
            catch (Exception error)
            {
                m_log.Error("Failed to save project (save as)", error);
                m_dialogService.MessageBox("Failed to save project",
                                          "Error",
                                          MessageBoxButton.OK,
                                          MessageBoxImage.Hand);
            }
        }

        public ICommand NewProject
        {
            get { return new RelayCommand(DoNewProject, () => m_networkWideTaskRunner.IsIdle); }
        }

        void DoNewProject()
        {
            m_standardOperations.New();
        }

        public ICommand OpenProject
        {
            get { return new RelayCommand<string>(DoOpenProject, (s) => m_networkWideTaskRunner.IsIdle); }
        }

        /// <summary>
        /// Takes the file name from the opened project rather than the argument, so the recent list
        /// stores the project's own path. A null result from Open returns without touching the
        /// recent list. Exceptions are logged and their message is shown.
        /// </summary>
        void DoOpenProject(string fileName)
        {
            try
            {
                var newProject = m_standardOperations.Open(fileName);
                if (newProject == null) return;
                m_appSettings.AddRecentProjects(newProject.FileName);
                UpdateRecentProjects();
            }
            catch (Exception error)
            {
                m_log.Error("Error loading project", error);
                m_dialogService.MessageBox(string.Format("Failed to open project: {0}", error.Message),
                                          "Error",
                                          MessageBoxButton.OK,
                                          MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Used by OpenRecentProject. It opens the full path, not the shortened display path.
        /// </summary>
        void DoOpenProject(IRecentProjectViewModel recentProject)
        {
            DoOpenProject(recentProject.FullPath);
        }

        /// <summary>
        /// Successful saves arrive here too, but only failures show a box, using the message's own
        /// text.
        /// </summary>
        void ProjectSaveCompleted(ProjectSavedMessage action)
        {
            if (!action.IsSuccess) m_dialogService.MessageBox(action.Message, "Error", MessageBoxButton.OK,
                                                              MessageBoxImage.Hand);
        }

        public ICommand ProjectSettings
        {
            get { return new RelayCommand(DoProjectSettings); }
        }

        /// <summary>
        /// Builds the settings dialog for the current m_project at the moment the command runs.
        /// </summary>
        void DoProjectSettings()
        {
            m_dialogService.ShowModal(m_projectSettingsDialogViewModelFactory.Create(m_project));
        }

        public ICommand ProjectPassword => new RelayCommand(DoProjectPassword);

        /// <summary>
        /// Same pattern as the project settings dialog, using the password configuration factory.
        /// </summary>
        public void DoProjectPassword()
        {
            m_dialogService.ShowModal(m_passwordConfigDialogViewModelFactory.Create(m_project));
        }

        public ICommand DeviceAccessSettings
        {
            get { return new RelayCommand(DoDeviceAccessSettings); }
        }

        /// <summary>
        /// Passes the current project to the device access settings factory and shows the dialog
        /// modally.
        /// </summary>
        void DoDeviceAccessSettings()
        {
            m_dialogService.ShowModal(m_deviceAccessSettingsDialogViewModelFactory.Create(m_project));
        }

        public ICommand ShdslReachCalculator
        {
            get { return new RelayCommand(DoShdslReachCalculator); }
        }

        /// <summary>
        /// The SHDSL reach calculator needs no project, so the factory takes no argument.
        /// </summary>
        void DoShdslReachCalculator()
        {
            m_dialogService.ShowModal(m_shdslReachDialogViewModelFactory.Create());
        }

        public ICommand ExitApplication
        {
            get { return new RelayCommand(DoExitApplication, () => m_networkWideTaskRunner.IsIdle); }
        }

        /// <summary>
        /// Disabled while the runner is busy. Whether the application really closes is left to
        /// AskToShutdown.
        /// </summary>
        void DoExitApplication()
        {
            m_applicationControl.AskToShutdown();
        }

        /// <summary>
        /// Experimental reports are hidden unless the command line switch for experimental features
        /// is set. The result is a lazy query that runs again on each enumeration, sorted by Name.
        /// </summary>
        public IEnumerable<IReport> Reports => m_reportsService.AvailableReports
                                                               .Where(r => m_commandLineSwitches.ExperimentalFeatures ||
                                                                           !r.Experimental)
                                                               .OrderBy(r => r.Name);

        public ICommand RunReport
        {
            get { return new RelayCommand<IReport>(DoRunReport); }
        }

        void DoRunReport(IReport report)
        {
            m_reportViewer.RunAndShowModal(report, true);
        }

        public ICommand ExportProjectTemplate
        {
            get { return new RelayCommand(DoExportProjectTemplate, () => m_project != null); }
        }

        /// <summary>
        /// A null result from GetProjectErrors means the project can be exported. Any other text is
        /// shown as an error, and the wizard is not opened.
        /// </summary>
        void DoExportProjectTemplate()
        {
            string errorMessage = m_projectTemplateExportService.GetProjectErrors(m_project);
            if (errorMessage != null)
            {
                m_dialogService.MessageBox(errorMessage, "Error", MessageBoxButton.OK,
                                          MessageBoxImage.Hand);
                return;
            }

            m_dialogService.ShowModal(m_wizardViewModelFactory.Create(m_exportPageWorkFlowFactory.Create()));
        }

        public ICommand BuildNetworkFromProjectTemplate
            => new RelayCommand(DoBuildNetworkFromProjectTemplate);

        /// <summary>
        /// Only the NotInstalled status blocks the wizard. Any other pcap status goes on. A new
        /// project must be created first, and if New() returns false the wizard is not shown.
        /// </summary>
        void DoBuildNetworkFromProjectTemplate()
        {
            if (m_winPcapService.PcapStatus == PcapStatus.NotInstalled)
            {
                m_dialogService.MessageBox("WinPcap is required to be installed for this function to work.",
                                          "Error",
                                          MessageBoxButton.OK,
                                          MessageBoxImage.Hand);
                return;
            }

            if (!m_standardOperations.New()) return;
            m_dialogService.ShowModal(m_wizardViewModelFactory.Create(m_networkBuilderPageWorkFlowFactory.Create()));
        }

        public bool HasUsersGuide
        {
            // The file check runs on first read only. Its result is cached, including a false
            // caused by an exception, so a guide installed later is not seen while this view model
            // lives.
            get { return m_hasUsersGuide ?? (m_hasUsersGuide = DoesUsersGuideExist()).Value; }
        }

        /// <summary>
        /// Any exception from the file system check is logged and treated as a missing guide.
        /// </summary>
        bool DoesUsersGuideExist()
        {
            try
            {
                return m_fileSystemService.FileExists(m_appSettings.UsersGuidePath);
            }
            catch (Exception e)
            {
                m_log.Error("Exception occurred while looking for user's guide.", e);
                return false;
            }
        }

        public ICommand ShowUsersGuide
        {
            get { return new RelayCommand(DoShowUsersGuide); }
        }

        /// <summary>
        /// Opens the guide path through the shell. Win32 error 1155 gets the no-reader message. Any
        /// other Win32Exception gets the failure-to-execute message, and other exceptions get the
        /// generic one. Each case is logged and shown.
        /// </summary>
        void DoShowUsersGuide()
        {
            try
            {
                m_shellOperations.OpenFile(m_appSettings.UsersGuidePath);
            }
            catch (Win32Exception e)
            {
                if (e.NativeErrorCode == 1155)
                {
                    m_log.Error("No PDF reader installed.", e);
                    m_dialogService.MessageBox("No PDF reader installed.", "Error", MessageBoxButton.OK,
                                              MessageBoxImage.Hand);
                }
                else
                {
                    m_log.Error("Failed to execute PDF reader.", e);
                    m_dialogService.MessageBox("Failed to execute PDF reader.", "Error", MessageBoxButton.OK,
                                              MessageBoxImage.Hand);
                }
            }
            catch (Exception e)
            {
                m_log.Error("Failed to open users guide.", e);
                m_dialogService.MessageBox("Failed to open user's guide.", "Error", MessageBoxButton.OK,
                                          MessageBoxImage.Hand);
            }
        }

        public ObservableCollection<IRecentProjectViewModel> RecentProjects
        {
            get { return m_recentProjects; }
            private set
            {
                // UpdateRecentProjects always assigns a new collection, so this check passes and
                // the changes are raised on every update. The save and open command properties are
                // raised along with the list so the view fetches them again.
                if (Equals(m_recentProjects, value)) return;
                m_recentProjects = value;
                RaisePropertyChanged("SaveProject");
                RaisePropertyChanged("SaveProjectAs");
                RaisePropertyChanged("OpenProject");
                RaisePropertyChanged("OpenRecentProject");
                RaisePropertyChanged("RecentProjects");
            }
        }

        void UpdateRecentProjects()
        {
            // The new empty collection is assigned first, raising its change, and is then filled.
            // The view sees the entries through the collection's own add notifications.
            RecentProjects = new ObservableCollection<IRecentProjectViewModel>();
            foreach (var recentProjectUnNormalizedPath in m_appSettings.RecentProjects)
            {
                // Null or empty stored entries are skipped.
                if (string.IsNullOrEmpty(recentProjectUnNormalizedPath)) continue;
                // The transformer gets the whole stored list as well as the entry, so the display
                // path of one project can depend on the others.
                string shortestPath = m_filePathTransformer.Transform(m_appSettings.RecentProjects,
                                                                      recentProjectUnNormalizedPath);
                RecentProjects.Add(m_recentProjectViewModelFactory.Create(recentProjectUnNormalizedPath, shortestPath));
            }
        }

        public ICommand OpenRecentProject
        {
            get
            {
                // Passes the recent project view model to the overload that opens its FullPath. It
                // is enabled only while idle.
                return new RelayCommand<IRecentProjectViewModel>(DoOpenProject,
                                                                 (s) => m_networkWideTaskRunner.IsIdle);
            }
        }

        public ICommand ConfigManager
        {
            get { return new RelayCommand(DoConfigManager); }
        }

        /// <summary>
        /// Shows the config manager dialog for the current project's physical network.
        /// </summary>
        void DoConfigManager()
        {
            m_dialogService.ShowModal(m_configManagerDialogViewModelFactory.Create(m_project.PhysicalNetwork));
        }

        public ISearchViewModel Search { get; }

        /// <summary>
        /// A new command per get, whose predicate reads CanUndo from the action manager when
        /// queried.
        /// </summary>
        public ICommand Undo => new RelayCommand(DoUndo, CanUndo);

        bool CanUndo()
        {
            return m_actionManager.CanUndo;
        }

        /// <summary>
        /// A failing undo shows the exception message in a box. Unlike the save paths, nothing is
        /// logged.
        /// </summary>
        void DoUndo()
        {
            try
            {
                m_actionManager.Undo();
            }
            catch (Exception e)
            {
                m_dialogService.MessageBox(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public ICommand Redo => new RelayCommand(DoRedo, CanRedo);

        bool CanRedo()
        {
            return m_actionManager.CanRedo;
        }

        /// <summary>
        /// Same handling as DoUndo. The exception message is shown and not logged.
        /// </summary>
        void DoRedo()
        {
            try
            {
                m_actionManager.Redo();
            }
            catch (Exception e)
            {
                m_dialogService.MessageBox(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public ICommand SwitchMode => new RelayCommand(DoSwitchMode);

        /// <summary>
        /// Unsaved changes are handled first, and a false answer stops the switch. The simulation
        /// query is asked only when the simulation switch is set. The mode changes only after every
        /// check returns true.
        /// </summary>
        void DoSwitchMode()
        {
            if (!m_standardOperations.QueryUnsavedChanges()) return;
            if (m_commandLineSwitches.RunSimulation)
            {
                if (!m_simulationQuery.QuerySimulationMode()) return;
            }
            m_applicationControl.SwitchMode();
        }

        public ICommand ExportSimulatorDefinition => new RelayCommand(DoExportSimulatorDefinition, CanExportSimulatorDefinition);

        /// <summary>
        /// A null path from the save dialog means the user cancelled, and nothing is exported. The
        /// export reads the project from the global state rather than m_project, and it also passes
        /// the selected interface address and the adapters enumerated at that moment.
        /// </summary>
        private void DoExportSimulatorDefinition()
        {
            string targetPath = m_dialogService.SaveFileDialog(null, null, ".xml", "XML Files|*.xml");
            if (targetPath == null) return;

            m_guiActionExecutor.ExecuteSafely("Failed to export simulation file.", 
                                              () => m_simulatorExporter.Export(m_globalState.CurrentlyOpenProject.PhysicalNetwork,
                                                                              m_localInterfaceSelection?.CurrentInterfaceAddress,
                                                                              m_localInterfaceService.Enumerate(),
                                                                               targetPath));
        }

        /// <summary>
        /// Enabled only while a project is open and the application was not started with the
        /// simulation switch.
        /// </summary>
        private bool CanExportSimulatorDefinition()
        {
            if (m_globalState.CurrentlyOpenProject == null) return false;
            return !m_commandLineSwitches.RunSimulation;
        }
    }
}
