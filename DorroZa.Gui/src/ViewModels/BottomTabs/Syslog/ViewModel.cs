/*
 * Keeps one row per source address that has sent syslog messages. Rows are built from the syslog
 * service's buffers at start and on every reload, and new rows are added as messages from new
 * addresses arrive. While a project is open, a row is tied to the network node that uses its
 * address and is updated as nodes are added or replaced in the project's physical network.
 * Subscriptions to the service and the global state are made once in the constructor; the network
 * subscriptions move with the open project. The selected row can be exported to a log file the
 * user chooses.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using log4net;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Syslog;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.BottomTabs.Syslog
{
    public class ViewModel : WeViewModelBase, IViewModel
    {
        private readonly IDeviceViewModelFactory m_deviceViewModelFactory;
        private readonly IService m_syslogService;
        private readonly IDialogService m_dialogService;
        private readonly ILog m_log;
        private readonly RelayCommand m_exportSelected;

        private IProject m_project;

        public ViewModel(
            IDeviceViewModelFactory deviceViewModelFactory,
            IService syslogService,
            IGlobalState globalState,
            IDialogService dialogService,
            ILog log
            )
        {
            if (deviceViewModelFactory == null) throw new ArgumentNullException("deviceViewModelFactory");
            if (syslogService == null) throw new ArgumentNullException("syslogService");
            if (globalState == null) throw new ArgumentNullException("globalState");
            if (dialogService == null) throw new ArgumentNullException("dialogService");
            if (log == null) throw new ArgumentNullException("log");

            // The collection and its change handler are set up before any row is added, so
            // HasSeenAnyMessage is notified during the initial fill as well.
            SeenDevices = new ObservableCollection<IDeviceViewModel>();
            SeenDevices.CollectionChanged += OnSeenDevicesCollectionChanged;

            m_deviceViewModelFactory = deviceViewModelFactory;
            m_syslogService = syslogService;
            m_dialogService = dialogService;
            m_log = log;

            syslogService.MessageArrived += OnMessageArrived;
            syslogService.SyslogBuffersReloaded += OnSyslogBuffersReloaded;
            globalState.CurrentlyOpenProjectChanged += OnProjectChanged;

            // The project is hooked before rows are built, so CreateDeviceViewModel can already
            // match addresses against the open project's nodes.
            HookProject(globalState.CurrentlyOpenProject);

            SetSeenDevices(syslogService.SyslogBuffers);

            m_exportSelected = new RelayCommand(DoExportSelected, CanExportSelected);
        }

        private void OnProjectChanged(IProject project)
        {
            HookProject(project);
        }

        private void HookProject(IProject project)
        {
            // Handlers are removed from the previous project's network first, so events from a
            // closed project no longer reach the rows. Rows created earlier keep the node they
            // were bound to; only later events and new rows use the new project. A null project
            // leaves the view unhooked.
            if (m_project != null)
            {
                m_project.PhysicalNetwork.NodeAdded -= OnNetworkNodeAdded;
                m_project.PhysicalNetwork.NodeReplaced -= OnNetworkNodeReplaced;
            }

            m_project = project;

            if (m_project != null)
            {
                m_project.PhysicalNetwork.NodeAdded += OnNetworkNodeAdded;
                m_project.PhysicalNetwork.NodeReplaced += OnNetworkNodeReplaced;
            }
        }

        private void OnNetworkNodeAdded(INetwork network, INetworkNode node)
        {
            // Only device nodes without an IP conflict are matched. The row is looked up by
            // address, and no row is created here, since rows only come from messages.
            var deviceNode = node as IDeviceNode;
            if (deviceNode == null || deviceNode.IpConflict)
                return;

            var deviceViewModel =
                SeenDevices.FirstOrDefault(sd => Equals(sd.Address, deviceNode.IPAddress));

            if (deviceViewModel == null)
                return;

            deviceViewModel.UpdateModel(deviceNode);
        }

        private void OnNetworkNodeReplaced(INetwork network, INetworkNode oldNode, INetworkNode newNode)
        {
            var oldDeviceNode = oldNode as IDeviceNode;
            var newDeviceNode = newNode as IDeviceNode;

            if (oldDeviceNode == null || newDeviceNode == null)
                return;

            // Matching is by reference to the old node, so rows keyed by address alone are not
            // updated.
            var deviceViewModel =
                SeenDevices.FirstOrDefault(sd => sd.Model == oldDeviceNode);

            if (deviceViewModel == null)
                return;

            deviceViewModel.UpdateModel(newDeviceNode);
        }

        /// <summary>
        /// Binds the row to a node only when exactly one node uses the IP. With zero or several
        /// matches the row is keyed by address alone. With no project open it is keyed by address too.
        /// </summary>
        private IDeviceViewModel CreateDeviceViewModel(IPAddress address, IEnumerable<Message> messages)
        {
            if (m_project == null)
                return m_deviceViewModelFactory.Create(address, messages);
            var nodesUsingThisIp = m_project.PhysicalNetwork.FindByIp(address).ToArray();
            return (nodesUsingThisIp.Length == 1)
                   ? m_deviceViewModelFactory.Create(nodesUsingThisIp.Single(), messages)
                   : m_deviceViewModelFactory.Create(address, messages);
        }

        private void OnMessageArrived(Message message)
        {
            // Addresses are compared with Equals, so equal IPAddress values from different
            // messages map to one row. The first message from an address creates a row seeded with
            // that single message, and later ones go to ProcessMessage.
            var deviceViewModel =
                SeenDevices.FirstOrDefault(d => Equals(d.Address, message.Address));

            if (deviceViewModel == null)
                SeenDevices.Add(CreateDeviceViewModel(message.Address, new[] { message }));
            else
                deviceViewModel.ProcessMessage(message);
        }

        private void SetSeenDevices(IDictionary<IPAddress, Message[]> currentState)
        {
            // The whole list is rebuilt from the service's snapshot, one row per dictionary key,
            // each seeded with that address's buffered messages. Every Clear and Add also raises
            // the HasSeenAnyMessage notification.
            SeenDevices.Clear();
            foreach (var sm in currentState)
            {
                SeenDevices.Add(CreateDeviceViewModel(sm.Key, sm.Value));
            }
        }

        private void OnSyslogBuffersReloaded(IDictionary<IPAddress, Message[]> currentState)
        {
            SetSeenDevices(currentState);
        }

        public ObservableCollection<IDeviceViewModel> SeenDevices { get; }

        private IDeviceViewModel m_selectedDevice;

        public IDeviceViewModel SelectedDevice
        {
            get
            {
                return m_selectedDevice;
            }
            set
            {
                if (Equals(m_selectedDevice, value))
                    return;
                m_selectedDevice = value;
                RaisePropertyChanged("IsDeviceSelected");
                RaisePropertyChanged("SelectedDevice");
                // Listeners receive the new row, which is null when the selection is cleared.
                SelectedDeviceChanged?.Invoke(m_selectedDevice);
                RaisePropertyChanged(() => IsDeviceSelected);
            }
        }

        public event Action<IDeviceViewModel> SelectedDeviceChanged;

        public bool IsDeviceSelected => SelectedDevice != null;

        public bool HasSeenAnyMessage => SeenDevices.Any();

        private void OnSeenDevicesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(() => HasSeenAnyMessage);
        }

        public ICommand ExportSelected => m_exportSelected;

        private void DoExportSelected()
        {
            string devIdentifier;
            if (!string.IsNullOrEmpty(SelectedDevice.Hostname) && !string.IsNullOrEmpty(SelectedDevice.Location))
                devIdentifier = $"{SelectedDevice.Hostname}@{SelectedDevice.Location}";
            else
                if (!string.IsNullOrEmpty(SelectedDevice.Hostname))
                    devIdentifier = SelectedDevice.Hostname;
                else
                    devIdentifier = SelectedDevice.Address.ToString();

            var outputFile = m_dialogService.SaveFileDialog(null, $"syslog-{devIdentifier}.log", ".log", "Log files (*.log)|*.log|All files (*.*)|*.*");

            // A null path means the dialog was cancelled.
            if (outputFile == null)
                return;

            // Export failures are logged with the exception and shown to the user, and they do not
            // propagate.
            try
            {
                m_syslogService.ExportLogMessages(SelectedDevice.Address, outputFile);
            }
            catch (Exception e)
            {
                m_log.Error($"Failed to export log file for {SelectedDevice.Address}", e);
                m_dialogService.MessageBox($"Failed to export log file: {e.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private bool CanExportSelected()
        {
            return SelectedDevice != null;
        }
    }
}
