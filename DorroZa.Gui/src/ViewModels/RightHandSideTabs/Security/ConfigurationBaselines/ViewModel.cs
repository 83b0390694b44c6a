/*
 * Keeps a list of per-device baseline entries built from the current node selection, one entry per
 * vendor device, and writes each entry's chosen backup to its device on Apply. Add, Clear,
 * ClearSelected and Apply are rebuilt on every read, so raising one of those property names makes
 * the view fetch a fresh command with current CanExecute. The list follows the open project's
 * network: a project change or a removed node drops the affected entries from both collections.
 * Entries are made by the injected factory, and removals always update both collections together.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using GalaSoft.MvvmLight.CommandWpf;
using DorroZa.ApplicationServices;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.ConfigurationBaselines
{
    /// <summary>
    /// The Baselines tab: the selected devices are added to a list, each is given one of its stored
    /// backups as configuration baseline, and Apply stores the choices on the devices. Later
    /// backups are compared with the baseline and raise alarms on a difference.
    /// </summary>
    public class ViewModel : WeViewModelBase, IViewModel
    {
        private readonly ISelectionService m_selectionService;
        private readonly IDeviceBaselineFactory m_deviceBaselineFactory;
        private readonly IDialogService m_dialogService;
        /// <summary>
        /// The network whose NodeRemoved event is subscribed; kept so the handler can be detached
        /// when the project changes.
        /// </summary>
        private INetwork m_network;

        public ViewModel(IGlobalState globalState, ISelectionService selectionService, IDeviceBaselineFactory deviceBaselineFactory,
                         IDialogService dialogService)
        {
            if (globalState == null) throw new ArgumentNullException(nameof(globalState));
            if (selectionService == null) throw new ArgumentNullException(nameof(selectionService));
            if (deviceBaselineFactory == null) throw new ArgumentNullException(nameof(deviceBaselineFactory));
            if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));

            m_selectionService = selectionService;
            m_deviceBaselineFactory = deviceBaselineFactory;
            m_dialogService = dialogService;

            globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
            // Run once here to subscribe to the already open project's network; the DoClear inside
            // it finds both collections empty.
            OnProjectChanged(globalState.CurrentlyOpenProject);
            // Add is recomputed on the view's next read, so it enables only when the new selection
            // holds an unlisted vendor device.
            m_selectionService.SelectedNetworkNodesChanged += nodes => RaisePropertyChanged(nameof(Add));
            // Clear and Apply depend only on whether the list has any entries.
            DeviceBaselines.CollectionChanged += (sender, args) =>
            {
                RaisePropertyChanged(nameof(Clear));
                RaisePropertyChanged(nameof(Apply));
            };
            SelectedDeviceBaselines.CollectionChanged += (sender, args) => RaisePropertyChanged(nameof(ClearSelected));
        }

        public ObservableCollection<IDeviceBaseline> DeviceBaselines { get; } = new ObservableCollection<IDeviceBaseline>();

        public ObservableCollection<IDeviceBaseline> SelectedDeviceBaselines { get; } = new ObservableCollection<IDeviceBaseline>();

        /// <summary>
        /// Adds the selected vendor devices that are not listed yet.
        /// </summary>
        public ICommand Add => new RelayCommand(DoAdd, () => NewlySelectedDevices().Any());

        public ICommand Clear => new RelayCommand(DoClear, () => DeviceBaselines.Any());

        public ICommand ClearSelected => new RelayCommand(DoClearSelected, () => SelectedDeviceBaselines.Any());

        public ICommand Apply => new RelayCommand(DoApply, () => DeviceBaselines.Any());

        private IVendorDeviceNode[] NewlySelectedDevices()
        {
            // A null selection counts as empty, and listed devices are excluded by comparing
            // against each entry's device; e.g. three selected devices, one already listed, yields
            // two.
            return (m_selectionService.SelectedNetworkNodes ?? Enumerable.Empty<INetworkNode>())
                   .OfType<IVendorDeviceNode>()
                   .Where(d => DeviceBaselines.All(b => b.Device != d))
                   .ToArray();
        }

        private void DoAdd()
        {
            foreach (var device in NewlySelectedDevices())
                DeviceBaselines.Add(m_deviceBaselineFactory.Create(device));
        }

        private void DoClear()
        {
            // Both collections are emptied, so no entry stays selected after leaving the list.
            SelectedDeviceBaselines.Clear();
            DeviceBaselines.Clear();
        }

        private void DoClearSelected()
        {
            // A copy of the selection is enumerated, so removing entries from the list cannot
            // disturb the loop.
            foreach (var deviceBaseline in SelectedDeviceBaselines.ToList())
                DeviceBaselines.Remove(deviceBaseline);
            SelectedDeviceBaselines.Clear();
        }

        private void DoApply()
        {
            // Collected before Apply runs, because Apply leaves these devices unchanged; they are
            // then reported by IP address, or by hostname when the address is null.
            var withoutBaseline = DeviceBaselines.Where(b => b.ConfigurationBaseline.SelectedConfiguration == null).ToList();
            foreach (var deviceBaseline in DeviceBaselines)
                deviceBaseline.Apply();
            if (withoutBaseline.Any())
                m_dialogService.MessageBox(
                    "No backup is chosen for these devices, so their baseline was left unchanged:\r\n" +
                    string.Join("\r\n", withoutBaseline.Select(b => b.IPAddress?.ToString() ?? b.Hostname)),
                    "Configuration baselines", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// The list holds the old project's devices, so it is emptied with the project; a device
        /// removed from the network leaves the list too.
        /// </summary>
        private void OnProjectChanged(IProject project)
        {
            // The old network's handler is detached first, so removals there no longer touch this
            // list.
            if (m_network != null)
                m_network.NodeRemoved -= OnNodeRemoved;
            m_network = project?.PhysicalNetwork;
            if (m_network != null)
                m_network.NodeRemoved += OnNodeRemoved;
            DoClear();
        }

        private void OnNodeRemoved(INetwork network, INetworkNode node)
        {
            // The matches are copied with ToList, because removing from DeviceBaselines while its
            // Where query is still enumerating would throw.
            foreach (var deviceBaseline in DeviceBaselines.Where(b => b.Device == node).ToList())
            {
                SelectedDeviceBaselines.Remove(deviceBaseline);
                DeviceBaselines.Remove(deviceBaseline);
            }
        }
    }
}
