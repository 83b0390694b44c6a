/*
 * Drives the simulator tab. It lists the simulated network's physical links and lets the user load
 * or reload a topology definition, factory-reset the simulated devices, break or mend the selected
 * link, and save a shortcut that starts the program in simulated mode. The link list is rebuilt
 * from the simulator application's topology through the connection factory at construction and
 * after each load or reload, and the first link is selected. Break and mend run on a worker task
 * and then post the Broken notification through the UI thread synchronizer. Reload and reset are
 * enabled only while a definition file is known.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using GalaSoft.MvvmLight.CommandWpf;
using DorroZa.ApplicationServices.Shortcut;
using DorroZa.Common;
using DorroZa.DataAccess.Settings;
using DorroZa.Simulator;
using DorroZa.Simulator.Models;

namespace DorroZa.Gui.ViewModels.BottomTabs.Simulator
{
    public class ViewModel : WeViewModelBase, IViewModel
    {
        private readonly ISimulatorApplication m_simulatorApplication;
        private readonly IDialogService m_dialogService;
        private readonly IPhysicalConnectionFactory m_physicalConnectionFactory;
        private readonly ILinkBreakerOrchestrator m_linkBreakerOrchestrator;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private readonly IAppSettings m_appSettings;
        private readonly RelayCommand m_breakSelectedPhysicalConnection;
        private readonly RelayCommand m_mendSelectedPhysicalConnection;
        private readonly IService m_shortcutService;
        private readonly IGuiActionExecutor m_guiActionExecutor;
        private readonly VendorBranding.IVendor m_vendor;

        public ViewModel(
            ISimulatorApplication simulatorApplication,
            IDialogService dialogService,
            IPhysicalConnectionFactory physicalConnectionFactory,
            ILinkBreakerOrchestrator linkBreakerOrchestrator,
            IUIThreadSynchronizer uiThreadSynchronizer,
            IAppSettings appSettings,
            IService shortcutService,
            IGuiActionExecutor guiActionExecutor,
            VendorBranding.IVendor vendor)
        {
            if (simulatorApplication == null) throw new ArgumentNullException(nameof(simulatorApplication));
            if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));
            if (physicalConnectionFactory == null) throw new ArgumentNullException(nameof(physicalConnectionFactory));
            if (linkBreakerOrchestrator == null) throw new ArgumentNullException(nameof(linkBreakerOrchestrator));
            if (uiThreadSynchronizer == null) throw new ArgumentNullException(nameof(uiThreadSynchronizer));
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));
            if (shortcutService == null) throw new ArgumentNullException(nameof(shortcutService));
            if (guiActionExecutor == null) throw new ArgumentNullException(nameof(guiActionExecutor));
            if (vendor == null) throw new ArgumentNullException(nameof(vendor));

            m_simulatorApplication = simulatorApplication;
            m_dialogService = dialogService;
            m_physicalConnectionFactory = physicalConnectionFactory;
            m_linkBreakerOrchestrator = linkBreakerOrchestrator;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
            m_appSettings = appSettings;
            m_shortcutService = shortcutService;
            m_guiActionExecutor = guiActionExecutor;
            m_vendor = vendor;
            Reset = new RelayCommand(DoReset, CanReset);
            Reload = new RelayCommand(DoReload, CanReload);
            Load = new RelayCommand(DoLoad);
            // These commands must exist before RefreshConnections runs below, because selecting
            // the first link calls RaiseCanExecuteChanged on both of them.
            m_breakSelectedPhysicalConnection = new RelayCommand(DoBreakSelectedPhysicalConnection, CanBreakSelectedPhysicalConnection);
            m_mendSelectedPhysicalConnection = new RelayCommand(DoMendSelectedPhysicalConnection, CanMendSelectedPhysicalConnection);

            // Fills the list at construction, so the tab shows the links of whatever topology the
            // simulator application already holds.
            RefreshConnections();
        }

        /// <summary>
        /// Each Connection in the current topology is wrapped in a new view model, so earlier
        /// selection objects are dropped. The first link becomes selected, or null when the network
        /// has no links.
        /// </summary>
        private void RefreshConnections()
        {
            PhysicalConnections = m_simulatorApplication.Topology.PhysicalNetwork.Connections.Select(m_physicalConnectionFactory.Create).ToList();
            SelectedPhysicalConnection = PhysicalConnections.FirstOrDefault();
            RaisePropertyChanged("PhysicalConnections");
        }

        public ICommand Reload { get; }

        public ICommand Load { get; }

        public ICommand Reset { get; }

        private IPhysicalConnection m_selectedPhysicalConnection;

        public IPhysicalConnection SelectedPhysicalConnection
        {
            get
            {
                return m_selectedPhysicalConnection;
            }
            set
            {
                if (Equals(m_selectedPhysicalConnection, value))
                    return;
                m_selectedPhysicalConnection = value;
                RaisePropertyChanged("SelectedPhysicalConnection");
                // Whether break and mend are enabled depends on the selection, so both commands
                // are told to re-query whenever it changes.
                m_breakSelectedPhysicalConnection.RaiseCanExecuteChanged();
                m_mendSelectedPhysicalConnection.RaiseCanExecuteChanged();
            }
        }

        private IList<IPhysicalConnection> m_physicalConnections;

        public IList<IPhysicalConnection> PhysicalConnections
        {
            get { return m_physicalConnections; }
            private set
            {
                if (Equals(m_physicalConnections, value))
                    return;
                m_physicalConnections = value;
                RaisePropertyChanged(nameof(PhysicalConnections));
            }
        }

        public ICommand BreakSelectedPhysicalConnection => m_breakSelectedPhysicalConnection;

        public ICommand MendSelectedPhysicalConnection => m_mendSelectedPhysicalConnection;

        /// <summary>
        /// Reloads the network, rebuilds the link list and re-raises every property, so values such
        /// as TopologyDefinitionFile are read again. An exception from any of these steps is shown
        /// in an error box instead of propagating, and the info message appears only when all of
        /// them succeed.
        /// </summary>
        private void DoReload()
        {
            try
            {
                m_simulatorApplication.ReloadNetwork();
                RefreshConnections();
                RaiseAllPropertiesChanged();
                m_dialogService.MessageBox(
                    "Simulated devices have been reloaded and reconfigured according to the simulation definition. " +
                        "Changes in DorroZa will not be visible until next scan/refresh.",
                    "Info",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            catch (Exception e)
            {
                m_dialogService.MessageBox(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Reload needs a definition file to reload from; a null path disables it.
        /// </summary>
        private bool CanReload()
        {
            return TopologyDefinitionFile != null;
        }

        private void DoLoad()
        {
            // The file browser opens in the installation folder's Simulator Definitions subfolder
            // and defaults to .xml. A null result means the user cancelled, and nothing changes.
            var simulatorDefinitionFile = m_dialogService.OpenFileDialog(Path.Combine(m_appSettings.InstallationFolder, "Simulator Definitions"), null, ".xml", "XML Files|*.xml|All Files|*.*");
            if (simulatorDefinitionFile == null)
                return;
            try
            {
                // Assigning the path happens inside the try, so any exception it raises is
                // reported in the error box and the list is not rebuilt.
                m_simulatorApplication.TopologyDefinitionFile = simulatorDefinitionFile;
                RefreshConnections();
                RaiseAllPropertiesChanged();
                m_dialogService.MessageBox(
                    "Simulated devices have been loaded and configured according to the simulation definition. " +
                        "Changes in DorroZa will not be visible until next scan/refresh.",
                    "Info",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            catch (Exception e)
            {
                m_dialogService.MessageBox(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Only asks the simulator application to reset; the link list is left as it is.
        /// </summary>
        private void DoReset()
        {
            m_simulatorApplication.FactoryResetNetwork();
            m_dialogService.MessageBox(
                "Devices have been factory reset. Changes in DorroZa will not be visible until next scan/refresh.",
                "Info",
                MessageBoxButton.OK,
                MessageBoxImage.Information
            );
        }

        private bool CanReset()
        {
            return TopologyDefinitionFile != null;
        }

        /// <summary>
        /// The selection is copied before the task starts, so the link that gets broken is the same
        /// one whose Broken notification is raised, even if the user selects another link in the
        /// meantime. The break runs on a worker thread, and the notification is posted through the
        /// UI thread synchronizer so the binding update happens on the UI thread.
        /// </summary>
        private void DoBreakSelectedPhysicalConnection()
        {
            var spc = m_selectedPhysicalConnection;
            Task.Run(() =>
            {
                m_linkBreakerOrchestrator.BreakLink(spc.Model);
                m_uiThreadSynchronizer.CallAsync(spc.RaiseBrokenChanged, false);
            });
        }

        /// <summary>
        /// Only checks that a link is selected, not whether it is already broken, so break and mend
        /// are always enabled together.
        /// </summary>
        private bool CanBreakSelectedPhysicalConnection()
        {
            return m_selectedPhysicalConnection != null;
        }

        /// <summary>
        /// Mirrors breaking: it captures the selection, mends the link on a worker thread, then
        /// announces Broken on the UI thread.
        /// </summary>
        private void DoMendSelectedPhysicalConnection()
        {
            var spc = m_selectedPhysicalConnection;
            Task.Run(() =>
            {
                m_linkBreakerOrchestrator.MendLink(spc.Model);
                m_uiThreadSynchronizer.CallAsync(spc.RaiseBrokenChanged, false);
            });
        }

        private bool CanMendSelectedPhysicalConnection()
        {
            return m_selectedPhysicalConnection != null;
        }

        /// <summary>
        /// Read straight from the simulator application with no notification of its own; the
        /// RaiseAllPropertiesChanged calls after load and reload are what refresh its bindings and
        /// those of IsTopologyDefinitionFileLoaded.
        /// </summary>
        public string TopologyDefinitionFile => m_simulatorApplication.TopologyDefinitionFile;

        public bool IsTopologyDefinitionFileLoaded => TopologyDefinitionFile != null;

        /// <summary>
        /// A new command with no CanExecute condition is created on every read.
        /// </summary>
        public ICommand MakeShortcut => new RelayCommand(DoMakeShortcut);

        private void DoMakeShortcut()
        {
            var targetPath = m_dialogService.SaveFileDialog(null, null, ".lnk", "Shortcuts|*.lnk");
            if (targetPath == null)
                return;
            // The shortcut targets the entry assembly's file, wrapped in quotes below so a path
            // with spaces stays one token.
            var exePath = Assembly.GetEntryAssembly().Location;
            // With a loaded definition at C:\Sim\lab.xml the arguments become
            // --simulated-network="C:\Sim\lab.xml", quoted for the same reason; without a
            // definition the plain --simulate switch is used.
            var args = TopologyDefinitionFile != null ? $"--simulated-network=\"{TopologyDefinitionFile}\"" : "--simulate";
            // Shortcut creation runs through ExecuteSafely with a fixed failure text. The
            // shortcut's description is the vendor product name followed by Simulated Mode.
            m_guiActionExecutor.ExecuteSafely(
                "Failed to create shortcut.",
                () =>
                {
                    m_shortcutService.CreateShortcut($"\"{exePath}\"", args, $"{m_vendor.ProductName} Simulated Mode", targetPath);
                });
        }
    }
}
