/*
 * Builds an SHDSL port configuration list from selected network nodes. Nodes that pass vendor,
 * firmware, family and DSL-port checks are queried for their SHDSL status and wrapped as device
 * view models in Devices. There, ports can be enabled or disabled in bulk, and edits make devices
 * dirty. Apply gathers per-device and per-connection warnings, asks for confirmation, sends every
 * dirty configuration to the service in one call, and commits on success. IsBusy brackets both
 * asynchronous operations and gates the add, apply and remove commands. Continuations run on the
 * UI scheduler, so Devices changes only there. Opening another project empties the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using GalaSoft.MvvmLight.CommandWpf;
using log4net;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Ports.Shdsl;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.Shdsl;
using Status = DorroZa.Services.TaldeVik.Shdsl.Status;
using IService = DorroZa.ApplicationServices.Ports.Shdsl.IService;
using IVendor = VendorBranding.IVendor;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl
{
    public class ViewModel : WeViewModelBase, IViewModel
    {
        private readonly ISelectionService m_selectionService;
        private readonly IDeviceViewModelFactory m_deviceViewModelFactory;
        private readonly IDialogService m_dialogService;
        private readonly IGlobalState m_globalState;
        private readonly IPortSettingsEvaluator m_portSettingsEvaluator;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private readonly ILog m_log;
        private readonly IVendor m_vendor;
        private readonly RelayCommand m_remove;
        private readonly RelayCommand m_addSelected;
        private readonly RelayCommand m_removeAll;
        private readonly RelayCommand m_apply;
        private readonly RelayCommand m_disableUnusedPorts;
        private readonly RelayCommand m_enableAllPorts;
        private readonly IDeviceDescriptionFactory m_deviceDescriptionFactory;
        private readonly IService m_shdslService;
        /// <summary>
        /// True while statuses are being fetched or configurations applied; the setter re-queries
        /// the add, apply and remove commands.
        /// </summary>
        private bool m_isBusy;
        public ViewModel(ISelectionService selectionService, IDeviceViewModelFactory deviceViewModelFactory, IDialogService dialogService, ILog log, IGlobalState globalState, IPortSettingsEvaluator portSettingsEvaluator, IUIThreadSynchronizer uiThreadSynchronizer, IVendor vendor, IDeviceDescriptionFactory deviceDescriptionFactory, IService shdslService)
        {
            if (selectionService == null) throw new ArgumentNullException("selectionService");
            if (deviceViewModelFactory == null) throw new ArgumentNullException("deviceViewModelFactory");
            if (dialogService == null) throw new ArgumentNullException("dialogService");
            if (log == null) throw new ArgumentNullException("log");
            if (globalState == null) throw new ArgumentNullException("globalState");
            if (portSettingsEvaluator == null) throw new ArgumentNullException("portSettingsEvaluator");
            if (uiThreadSynchronizer == null) throw new ArgumentNullException("uiThreadSynchronizer");
            if (vendor == null) throw new ArgumentNullException("vendor");
            if (deviceDescriptionFactory == null) throw new ArgumentNullException("deviceDescriptionFactory");
            if (shdslService == null) throw new ArgumentNullException("shdslService");

            m_selectionService = selectionService;
            m_deviceViewModelFactory = deviceViewModelFactory;
            m_dialogService = dialogService;
            m_globalState = globalState;
            m_portSettingsEvaluator = portSettingsEvaluator;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
            m_vendor = vendor;
            m_deviceDescriptionFactory = deviceDescriptionFactory;
            m_shdslService = shdslService;
            m_log = log;
            Devices = new ObservableCollection<IDeviceViewModel>();
            // Devices belong to the open project, so switching projects drops them all.
            globalState.CurrentlyOpenProjectChanged += OnProjectChanged;

            // Predicates that read IsBusy or Devices are refreshed through InvalidateAllCommands
            // or explicit RaiseCanExecuteChanged calls.
            m_remove = new RelayCommand(DoRemove, CanRemove);
            m_addSelected = new RelayCommand(DoAddSelected, CanAddSelected);
            m_removeAll = new RelayCommand(DoRemoveAll, CanRemoveAll);
            m_apply = new RelayCommand(DoApply, CanApply);
            m_disableUnusedPorts = new RelayCommand(DoDisableUnusedPorts, CanDisableUnusedPorts);
            m_enableAllPorts = new RelayCommand(DoEnableAllPorts, CanEnableAllPorts);
        }
        public ICommand EnableAllPorts { get { return m_enableAllPorts; } }
        private bool CanEnableAllPorts()
        {
            // Offered while any port on any listed device is disabled.
            return Devices.Any(d => d.Ports.Any(p => !p.Enabled));
        }
        private void DoEnableAllPorts()
        {
            foreach (var device in Devices)
                foreach (var port in device.Ports)
                    port.Enabled = true;
        }
        public ICommand DisableUnusedPorts { get { return m_disableUnusedPorts; } }
        private bool CanDisableUnusedPorts()
        {
            // Offered only while some enabled port has no link, so the command has something to
            // change.
            return Devices.Any(d => d.Ports.Any(p => p.Enabled && !p.IsLinkUp));
        }
        private void DoDisableUnusedPorts()
        {
            // Every port without link is disabled, including ones already off; ports with link
            // keep their state.
            foreach (var device in Devices)
                foreach (var port in device.Ports.Where(p => !p.IsLinkUp))
                    port.Enabled = false;
        }
        private void Clear()
        {
            // Handlers are detached before clearing so removed view models no longer re-query
            // Apply.
            foreach (var device in Devices)
                device.IsDirtyChanged -= OnDeviceViewModelIsDirtyChanged;
            Devices.Clear();
        }
        private void OnProjectChanged(IProject newProject)
        {
            Clear();
        }
        public ObservableCollection<IDeviceViewModel> Devices { get; private set; }
        /// <summary>
        /// A lazy query that runs again on each enumeration, so it reflects each device's current
        /// IsDirty value.
        /// </summary>
        public IEnumerable<IDeviceViewModel> DirtyDevices { get { return Devices.Where(d => d.IsDirty); } }
        public bool IsBusy
        {
            set
            {
                if (m_isBusy != value)
                {
                    m_isBusy = value;
                    RaisePropertyChanged("IsBusy");
                    // Busy state changes four command predicates, so all four are re-queried
                    // together.
                    InvalidateAllCommands();
                }
            }
            get { return m_isBusy; }
        }

        public ICommand AddSelected { get { return m_addSelected; } }
        private void DoAddSelected()
        {
            // Keeps vendor nodes that meet all of these tests: the description supports DSL port
            // editing, there is no IP conflict, the firmware version is valid, the chassis id is
            // not already listed, there is at least one DSL port, and the family is not falcon
            // (ignoring case).
            var selectedCapableIndependentNodes = m_selectionService.SelectedNetworkNodesAs<INetworkNode>()
                .OfType<IVendorDeviceNode>()
                .Where(n => m_vendor.Devices.Capabilities.SupportsDslPortEditing(m_deviceDescriptionFactory.Create(n)))
                .Where(n => !n.IpConflict && n.FirmwareVersion != null && n.FirmwareVersion.IsValid && Devices.FirstOrDefault(m => m.OriginalNode.ChassisId.Equals(n.ChassisId)) == null && n.Ports.Any(p => p.Type == PortType.Dsl))
                .Where(n => !string.Equals(n.Family, "falcon", StringComparison.OrdinalIgnoreCase));
            IsBusy = true;
            // One GetStatus call per node runs concurrently; Task.WhenAll enumerates the filtered
            // nodes once, before any status arrives.
            Task.WhenAll(selectedCapableIndependentNodes.Select(d => m_shdslService.GetStatus(d, CancellationToken.None).ContinueWith(t =>
            {
                // A faulted or cancelled status query adds nothing and shows no message; its
                // continuation still completes, so WhenAll always finishes.
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    var device = m_deviceViewModelFactory.Create(d, t.Result);
                    Devices.Add(device);
                    device.IsDirtyChanged += OnDeviceViewModelIsDirtyChanged;
                    m_enableAllPorts.RaiseCanExecuteChanged();
                    m_disableUnusedPorts.RaiseCanExecuteChanged();
                }
            }, m_uiThreadSynchronizer.UITaskScheduler))).ContinueWith(t =>
            {
                // Runs once every per-node continuation has ended, whatever the outcome, so the
                // busy state is always cleared.
                IsBusy = false;
            }, m_uiThreadSynchronizer.UITaskScheduler);
        }
        private void OnDeviceViewModelIsDirtyChanged(IDeviceViewModel obj)
        {
            // Apply depends on DirtyDevices, so any change to a device's dirty flag re-queries it.
            m_apply.RaiseCanExecuteChanged();
        }
        private bool CanAddSelected()
        {
            if (IsBusy)
                return false;
            // Uses the same tests as DoAddSelected; Any() stops at the first node that passes,
            // without asking the status service.
            return m_selectionService.SelectedNetworkNodesAs<INetworkNode>()
                .OfType<IVendorDeviceNode>()
                .Where(n => m_vendor.Devices.Capabilities.SupportsDslPortEditing(m_deviceDescriptionFactory.Create(n)))
                .Where(n => !n.IpConflict && n.FirmwareVersion != null && n.FirmwareVersion.IsValid)
                .Where(n => !string.Equals(n.Family, "falcon", StringComparison.OrdinalIgnoreCase))
                .Where(node => Devices.FirstOrDefault(n => n.OriginalNode.ChassisId.Equals(node.ChassisId)) == null && node.Ports.Any(p => p.Type == PortType.Dsl))
                .Any();
        }

        public ICommand RemoveAll { get { return m_removeAll; } }
        private void DoRemoveAll()
        {
            Clear();
        }
        private bool CanRemoveAll()
        {
            return !IsBusy && Devices.Any();
        }
        public ICommand Apply { get { return m_apply; } }
        private bool CanApply()
        {
            // Apply needs at least one dirty device and no operation in progress.
            return !IsBusy && DirtyDevices.Any();
        }
        private string FormatDeviceName(IDeviceViewModel device, IDeviceViewModel otherDevice)
        {
            // When both ends share a hostname (ignoring case, empty included), the IP address
            // tells them apart; for example, two devices named sw1 are each shown by their
            // address.
            if (string.Equals(device.Hostname, otherDevice.Hostname,
                    StringComparison.OrdinalIgnoreCase))
                return device.IPAddress;
            // Otherwise the hostname is used, falling back to the IP address when the hostname is
            // null or empty.
            return (string.IsNullOrEmpty(device.Hostname)
                ? device.IPAddress
                : device.Hostname);
        }
        private IEnumerable<string> GetPortSettingsWarningMessages()
        {
            // Each evaluated port pair yields one bullet that names both ends, followed by one
            // indented line per message.
            foreach (var portPairIssues in m_portSettingsEvaluator.Evaluate(Devices))
            {
                yield return string.Format("• Connection {0}:{1} ↔ {2}:{3}",
                    FormatDeviceName(portPairIssues.Port1.Device, portPairIssues.Port2.Device),
                    portPairIssues.Port1.PortName,
                    FormatDeviceName(portPairIssues.Port2.Device, portPairIssues.Port1.Device),
                    portPairIssues.Port2.PortName);
                foreach (var message in portPairIssues.Messages)
                {
                    yield return string.Format("    ◦ {0}", message);
                }
            }
        }
        private void DoApply()
        {
            // With more than one device to change, the connection point of DorroZa to the network
            // has to be known before applying; a single device is allowed without it.
            if (DirtyDevices.Count() > 1 && !DorroZaPositionIsKnown)
            {
                m_dialogService.MessageBox(
                    "It is not known where DorroZa connects to your network. Either wait for DorroZa to discover the connection, or add the connection manually.",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Per-device warnings come first, each bulleted, then the connection issues; if there
            // are none, the string is empty and the dialog is skipped.
            var messages = string.Join("\r\n", Devices
                .SelectMany(d => d.WarningMessages)
                .Select(m => string.Format("• {0}", m))
                .Concat(GetPortSettingsWarningMessages())
                .ToArray());
            if (messages.Length > 0)
            {
                // No is the default result, and any answer except Yes abandons Apply.
                var messageBoxResult = m_dialogService.MessageBox(
                    string.Format("{0}\r\n\r\nContinue anyway?", messages),
                    "Warning",
                    MessageBoxButton.YesNo, MessageBoxResult.No,
                    MessageBoxImage.Warning);
                if (messageBoxResult != MessageBoxResult.Yes)
                    return;
                // Only a confirmed override is logged, together with the full warning text.
                m_log.WarnFormat("User went ahead and ignored the warnings:\r\n{0}", messages);
            }
            // Set before the call so the commands stay disabled until the continuation clears the
            // flag.
            IsBusy = true;
            // All dirty devices go in one request, keyed by each device's original node.
            m_shdslService.ApplyConfigurations(
                m_globalState.CurrentlyOpenProject.PhysicalNetwork,
                DirtyDevices.ToDictionary(d => d.OriginalNode, d => d.Configuration))
                .ContinueWith(t =>
                {
                    // Changes are committed only when applying completed; otherwise they stay
                    // dirty and an error is shown. DirtyDevices is re-evaluated here, and it
                    // empties as devices commit.
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        DirtyDevices.ForEach(d => d.CommitChanges());
                    }
                    else
                    {
                        m_log.Error("Applying the SHDSL configurations did not complete.", t.Exception);
                        m_dialogService.MessageBox(
                            "Applying the configuration to the devices did not complete. The pending changes have been kept.",
                            "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    // Cleared in both branches so the list is usable again after a failure.
                    IsBusy = false;
                }, m_uiThreadSynchronizer.UITaskScheduler);
        }
        private bool DorroZaPositionIsKnown
        {
            get
            {
                // The position counts as known once the open project's physical network holds at
                // least one DorroZa connection; an open project is required.
                return m_globalState.CurrentlyOpenProject.PhysicalNetwork.Connections
                    .OfType<IDorroZaConnection>().Any();
            }
        }
        public ICommand Remove { get { return m_remove; } }
        private bool CanRemove()
        {
            return !IsBusy && Devices.Any(d => d.IsSelected);
        }
        private void DoRemove()
        {
            // The selection is captured first, so removals cannot change which devices count as
            // selected.
            var selectedModels = Devices.Where(d => d.IsSelected).ToArray();
            // Walking backwards keeps unvisited indexes valid: with selected devices at indexes 1
            // and 3 of four, index 3 goes, index 2 stays, then index 1 goes.
            for (var i = Devices.Count - 1; i >= 0; --i)
            {
                var device = Devices[i];
                if (selectedModels.Contains(device))
                {
                    var removed = Devices[i];
                    // Detached so the removed view model no longer re-queries Apply.
                    removed.IsDirtyChanged -= OnDeviceViewModelIsDirtyChanged;
                    Devices.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// The bulk port commands are not refreshed here; DoAddSelected refreshes them after each
        /// add.
        /// </summary>
        private void InvalidateAllCommands()
        {
            m_addSelected.RaiseCanExecuteChanged();
            m_apply.RaiseCanExecuteChanged();
            m_removeAll.RaiseCanExecuteChanged();
            m_remove.RaiseCanExecuteChanged();
        }
    }
}
