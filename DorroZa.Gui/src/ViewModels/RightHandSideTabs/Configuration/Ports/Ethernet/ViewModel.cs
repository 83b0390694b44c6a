/*
 * Backs an editor that lists selected network devices with their Ethernet port settings and writes
 * edited settings back through an Ethernet service. Adding devices filters the current selection
 * and fetches each device's status asynchronously. On the UI task scheduler, each status becomes
 * device and port view models in Nodes. Apply converts the listed ports back into service
 * configurations, mapping speed limits and ingress packet-match flags in reverse. A busy counter
 * tracks outstanding service calls and disables most commands while above zero. Changing the open
 * project empties the list and the selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using VendorBranding;
using GalaSoft.MvvmLight.CommandWpf;
using log4net;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Ports.Ethernet;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.Eth;
using IService = DorroZa.ApplicationServices.Ports.Ethernet.IService;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Ethernet
{
    public class ViewModel : WeViewModelBase, IViewModel
    {
        private readonly ISelectionService m_selectionService;
        /// <summary>
        /// Number of service calls started but not yet finished; it is changed through BusyCount so
        /// that IsBusy notifications fire.
        /// </summary>
        private int m_busyCount;
        /// <summary>
        /// These two commands are kept as fields, unlike the others, so Add can call
        /// RaiseCanExecuteChanged on them after each device arrives.
        /// </summary>
        private readonly RelayCommand m_disableUnusedPorts;
        private readonly RelayCommand m_enableAllPorts;
        private readonly IVendor m_vendor;
        private readonly IDeviceDescriptionFactory m_deviceDescriptionFactory;
        private readonly IService m_ethernetService;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;


        /// <summary>
        /// Raised on the UI scheduler after every status fetch finishes, whether or not a device
        /// was added to Nodes.
        /// </summary>
        public event EventHandler<EventArgs> AddCompleted;

        public ViewModel(ISelectionService selectionService, ILog log, IGlobalState globalState,
            IVendor vendor, IService ethernetService, IDeviceDescriptionFactory deviceDescriptionFactory,
            IUIThreadSynchronizer uiThreadSynchronizer)
        {
            if (selectionService == null) throw new ArgumentNullException("selectionService");
            if (log == null) throw new ArgumentNullException("log");
            if (globalState == null) throw new ArgumentNullException("globalState");

            if (vendor == null) throw new ArgumentNullException("vendor");
            if (ethernetService == null) throw new ArgumentNullException("ethernetService");
            if (deviceDescriptionFactory == null) throw new ArgumentNullException("deviceDescriptionFactory");
            if (uiThreadSynchronizer == null) throw new ArgumentNullException("uiThreadSynchronizer");

            m_selectionService = selectionService;
            m_vendor = vendor;
            m_deviceDescriptionFactory = deviceDescriptionFactory;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
            m_ethernetService = ethernetService;
            Nodes = new ObservableCollection<IDeviceViewModel>();
            SelectedItems = new ObservableCollection<IDeviceViewModel>();
            // globalState now holds a reference to this view model through the handler, which
            // clears both lists whenever the open project changes.
            globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
            m_disableUnusedPorts = new RelayCommand(DoDisableUnusedPorts, CanDisableUnusedPorts);
            m_enableAllPorts = new RelayCommand(DoEnableAllPorts, CanEnableAllPorts);

        }

        public ICommand EnableAllPorts
        {
            get { return m_enableAllPorts; }
        }

        private bool CanEnableAllPorts()
        {
            // True when at least one port on any listed node is disabled; with no nodes listed it
            // is false.
            return Nodes.Any(p => p.Ports.Any(pc => !pc.Enabled));
        }

        private void DoEnableAllPorts()
        {
            // Only the view models change here; nothing reaches the devices until Apply runs.
            foreach (var node in Nodes)
                foreach (var port in node.Ports)
                    port.Enabled = true;
        }

        public ICommand DisableUnusedPorts
        {
            get { return m_disableUnusedPorts; }
        }

        private bool CanDisableUnusedPorts()
        {
            // Enabled when any port is enabled, regardless of its link state.
            return Nodes.Any(p => p.Ports.Any(pc => pc.Enabled));
        }

        private void DoDisableUnusedPorts()
        {
            // Only ports whose link is down are disabled; ports with link up keep their current
            // Enabled value.
            foreach (var node in Nodes)
                foreach (var port in node.Ports.Where(p => !p.IsLinkUp))
                    port.Enabled = false;
        }

        private void Clear()
        {
            // Clearing does not stop a status fetch already in flight; its continuation still adds
            // its device to this same collection afterwards.
            Nodes.Clear();
            SelectedItems.Clear();
        }

        private void OnProjectChanged(IProject newProject)
        {
            Clear();
        }

        private ObservableCollection<IDeviceViewModel> m_nodes;
        public ObservableCollection<IDeviceViewModel> Nodes
        {
            get { return m_nodes; }
            set
            {
                // These notifications make bindings reread the command properties, each of which
                // builds a new RelayCommand, so their can-execute state is queried again.
                if (Equals(m_nodes, value)) return;
                m_nodes = value;
                RaisePropertyChanged(() => AddSelected);
                RaisePropertyChanged(() => RemoveAll);
                RaisePropertyChanged(() => Apply);
                RaisePropertyChanged(() => MoveUp);
                RaisePropertyChanged(() => MoveDown);
                RaisePropertyChanged(() => Remove);
                RaisePropertyChanged(() => Nodes);
            }
        }

        private ObservableCollection<IDeviceViewModel> m_selectedItems;
        public ObservableCollection<IDeviceViewModel> SelectedItems
        {
            get { return m_selectedItems; }
            set
            {
                if (Equals(m_selectedItems, value)) return;
                m_selectedItems = value;

                RaisePropertyChanged(() => RemoveAll);
                RaisePropertyChanged(() => MoveUp);
                RaisePropertyChanged(() => MoveDown);
                RaisePropertyChanged(() => Remove);
                RaisePropertyChanged(() => SelectedItems);


            }
        }

        public bool IsBusy { get { return m_busyCount > 0; } }

        /// <summary>
        /// Adds ports in the order of the configured ports; a null status or null configuration
        /// leaves the device with no ports.
        /// </summary>
        private void PrepareViewModel(DeviceViewModel item, Status status)
        {
            if (status?.Configuration != null)
                foreach (var priortConfiguration in status.Configuration.Ports)
                {
                    // This needs a PortStatuses entry for every configured port name, or the
                    // lookup fails. Match all is true only when the ingress limit exists and its
                    // PacketMatch is All. Each of the other match flags is read separately from
                    // the same mask.
                    item.Ports.Add(new PortViewModel(priortConfiguration.PortName, priortConfiguration.Speed, priortConfiguration.Type,
                        ConvertLimit(priortConfiguration.IngressLimit), ConvertLimit(priortConfiguration.EgressLimit),
                            priortConfiguration.IngressLimit != null && priortConfiguration.IngressLimit.PacketMatch == IngressPacketMatch.All,
                            priortConfiguration.IngressLimit != null && priortConfiguration.IngressLimit.PacketMatch.HasFlag(IngressPacketMatch.Broadcast),
                            priortConfiguration.IngressLimit != null && priortConfiguration.IngressLimit.PacketMatch.HasFlag(IngressPacketMatch.Multicast),
                            priortConfiguration.IngressLimit != null && priortConfiguration.IngressLimit.PacketMatch.HasFlag(IngressPacketMatch.UnknownUnicast),
                        priortConfiguration.AggregatingParentPort, status.PortStatuses[priortConfiguration.PortName].IsLinkUp,priortConfiguration.IsEnabled));

                }
        }

        /// <summary>
        /// Every read creates a new RelayCommand; bindings get a fresh one when Nodes or
        /// SelectedItems is replaced and the setters raise this property.
        /// </summary>
        public ICommand AddSelected { get { return new RelayCommand(CommandAddSelected, CommandAddSelectedCanExecute); } }

        private void CommandAddSelected()
        {
            AddSelectedTaldeVikNodesToSelection();
        }

        private bool CommandAddSelectedCanExecute()
        {
            return !IsBusy && CanAddSelectedTaldeVikNodesToSelection();
        }

        public ICommand RemoveAll { get { return new RelayCommand(CommandRemoveAll, CommandRemoveAllCanExecute); } }

        private void CommandRemoveAll()
        {
            Clear();
        }

        private bool CommandRemoveAllCanExecute()
        {
            return !IsBusy && Nodes != null && Nodes.Count > 0;
        }

        public ICommand Apply
        {
            get { return new RelayCommand(CommandApply, CommandApplyCanExecute); }
        }

        private bool CommandApplyCanExecute()
        {
            return !IsBusy && Nodes != null && Nodes.Count > 0;
        }

        private void CommandApply()
        {
            // The counter rises before the call, and the continuation lowers it whatever the
            // task's outcome, on the UI scheduler so IsBusy changes there.
            BusyCount++;
            // ToDictionary keys on OriginalNode and would throw on a duplicate, which HasBeenAdded
            // keeps out of Nodes. Port type and aggregating parent are sent as null; only name,
            // speed, limits and enabled state come from the port view models.
            m_ethernetService.ApplyConfigurations(Nodes.ToDictionary(n => n.OriginalNode,
                n => new Services.TaldeVik.Eth.Configuration
                {
                    Ports = n.Ports.Select(port => new PortConfiguration(port.PortName, port.Speed, null,
                    ConvertLimit(port.IngressLimit,port.MatchAllPackets,port.MatchBroadcastPackets,port.MatchMulticastPackets,port.MatchUnknownUnicastPackets),ConvertLimit(port.EgressLimit)
                    ,null, port.Enabled)).ToList()
                }))
            .ContinueWith(t => BusyCount--, m_uiThreadSynchronizer.UITaskScheduler );
        }

        /// <summary>
        /// Maps a service-side limit to the model type: null becomes NoSpeedLimit, the three
        /// bit-rate units become bit-rate limits, and any unit other than frames or kilo frames per
        /// second becomes mega frames per second.
        /// </summary>
        private PortSpeedLimit ConvertLimit(Services.TaldeVik.Eth.PortSpeedLimit portSpeedLimit)
        {
            if (portSpeedLimit == null) return new NoSpeedLimit();
            switch(portSpeedLimit.Unit)
            {
                case PortSpeedLimitUnit.GigaBitsPerSecond:
                    return new BitRatePortSpeedLimit(portSpeedLimit.Speed, BitRateUnit.GigaBitsPerSecond);
                case PortSpeedLimitUnit.MegaBitsPerSecond:
                    return new BitRatePortSpeedLimit(portSpeedLimit.Speed, BitRateUnit.MegaBitsPerSecond);
                case PortSpeedLimitUnit.KiloBitsPerSecond:
                    return new BitRatePortSpeedLimit(portSpeedLimit.Speed, BitRateUnit.KiloBitsPerSecond);
                case PortSpeedLimitUnit.FramesPerSecond:
                    return new FrameRatePortSpeedLimit(portSpeedLimit.Speed, FrameRateUnit.FramesPerSecond);
                case PortSpeedLimitUnit.KiloFramesPerSecond:
                    return new FrameRatePortSpeedLimit(portSpeedLimit.Speed, FrameRateUnit.KiloFramesPerSecond);
                default:
                    return new FrameRatePortSpeedLimit(portSpeedLimit.Speed, FrameRateUnit.MegaFramesPerSecond);
            }
        }

        /// <summary>
        /// Ingress variant used by Apply. It reuses the conversion below for unit and speed, so a
        /// NoSpeedLimit yields null and no packet match is sent at all.
        /// </summary>
        private IngressPortSpeedLimit ConvertLimit(PortSpeedLimit portSpeedLimit, bool matchAllPackets,
            bool matchBroadcastPackets, bool matchMulticastPackets, bool matchUnknownUnicastPackets)
        {
            var limit = ConvertLimit(portSpeedLimit);
            if (limit == null) return null;

            var match = IngressPacketMatch.All;
            // When all packets are matched, the mask stays All, which is how the status path
            // reads match all back. Individual flags are only combined when match all is off.
            if (!matchAllPackets)
            {
                if (matchBroadcastPackets) match |= IngressPacketMatch.Broadcast;
                if (matchMulticastPackets) match |= IngressPacketMatch.Multicast;
                if (matchUnknownUnicastPackets) match |= IngressPacketMatch.UnknownUnicast;
            }
            return new IngressPortSpeedLimit {Unit = limit.Unit, Speed = limit.Speed, PacketMatch = match};
        }

        /// <summary>
        /// Reverse mapping: NoSpeedLimit becomes null, and bit-rate units other than giga and kilo
        /// map to megabits. Anything not a bit-rate limit is cast to FrameRatePortSpeedLimit, so
        /// any other subtype makes the cast throw InvalidCastException.
        /// </summary>
        private Services.TaldeVik.Eth.PortSpeedLimit ConvertLimit(PortSpeedLimit portSpeedLimit)
        {
            if (portSpeedLimit is NoSpeedLimit) return null;
            var typedLimit = portSpeedLimit as BitRatePortSpeedLimit;
            if (typedLimit != null)
            {
                switch (typedLimit.Unit)
                {
                    case BitRateUnit.GigaBitsPerSecond:
                        return new Services.TaldeVik.Eth.PortSpeedLimit { Speed = typedLimit.Speed, Unit = PortSpeedLimitUnit.GigaBitsPerSecond };
                    case BitRateUnit.KiloBitsPerSecond:
                        return new Services.TaldeVik.Eth.PortSpeedLimit { Speed = typedLimit.Speed, Unit = PortSpeedLimitUnit.KiloBitsPerSecond };
                    default:
                        return new Services.TaldeVik.Eth.PortSpeedLimit { Speed = typedLimit.Speed, Unit = PortSpeedLimitUnit.MegaBitsPerSecond };
                }
            }

            var typeFrame = (FrameRatePortSpeedLimit)portSpeedLimit;
            // Frame units other than frames and kilo frames per second fall through to mega frames
            // per second.
            switch (typeFrame.Unit)
            {
                case FrameRateUnit.FramesPerSecond:
                    return new Services.TaldeVik.Eth.PortSpeedLimit { Speed = typeFrame.Speed, Unit = PortSpeedLimitUnit.FramesPerSecond };
                case FrameRateUnit.KiloFramesPerSecond:
                    return new Services.TaldeVik.Eth.PortSpeedLimit { Speed = typeFrame.Speed, Unit = PortSpeedLimitUnit.KiloFramesPerSecond };
                default:
                    return new Services.TaldeVik.Eth.PortSpeedLimit { Speed = typeFrame.Speed, Unit = PortSpeedLimitUnit.MegaFramesPerSecond };
            }
        }

        private bool HasBeenAdded(INetworkNode node)
        {
            // Compares by reference against each view model's OriginalNode, unlike the chassis ID
            // check in the add filter.
            return Nodes.Any(d => d.OriginalNode == node);
        }

        private void AddSelectedTaldeVikNodesToSelection()
        {
            // These filters must stay in step with CanAddSelectedTaldeVikNodesToSelection so the
            // command enables exactly when something would be added. Devices whose chassis ID is
            // already listed are left out.
            var nodesToBeAdded = m_selectionService.SelectedNetworkNodesAsArrayOf<INetworkNode>()
                .OfType<IVendorDeviceNode>()
                .Where(n => m_vendor.Devices.Capabilities.SupportsEthPortEditing(
                    m_deviceDescriptionFactory.Create(n)))
                .Where(n => !n.IpConflict)
                .Where(n => n.FirmwareVersion != null)
                .Where(n => n.FirmwareVersion.IsValid)
                .Where(n => Nodes.Any(m => m.LldpChassisId.Equals(n.ChassisId)) == false).ToArray();

            // A node must pass both the chassis ID filter above and this object check. Each
            // started fetch adds one to BusyCount, which its continuation takes back.
            foreach (var node in nodesToBeAdded)
            {
                if (!HasBeenAdded(node))
                {
                    Add(node);
                    BusyCount++;
                }
            }
        }

        private void Add(IVendorDeviceNode device)
        {
            try
            {
                // CancellationToken.None means a fetch cannot be cancelled, even by RemoveAll or a
                // project change.
                m_ethernetService.GetStatus(device, CancellationToken.None)
                    .ContinueWith(t =>
                    {
                        // Runs on the UI scheduler, so Nodes, which is bound to the view, is
                        // changed on the UI thread.
                        BusyCount--;
                        // A faulted or cancelled fetch adds no device but still refreshes the two
                        // commands and raises AddCompleted.
                        if (t.Status == TaskStatus.RanToCompletion)
                        {
                            var viewModel = new DeviceViewModel(device);
                            PrepareViewModel(viewModel, t.Result);
                            Nodes.Add(viewModel);
                        }
                        m_disableUnusedPorts.RaiseCanExecuteChanged();
                        m_enableAllPorts.RaiseCanExecuteChanged();
                        RaiseAddCompleted();
                    }, m_uiThreadSynchronizer.UITaskScheduler);
            }
            catch (Exception)
            {
                // Only exceptions thrown synchronously by GetStatus reach here; failures of the
                // returned task are seen by the continuation instead.
                BusyCount--;
            }
        }

        private bool CanAddSelectedTaldeVikNodesToSelection()
        {
            // The same filter chain as the add method, ending in Any, so evaluation stops at the
            // first qualifying node.
            return m_selectionService.SelectedNetworkNodesAsArrayOf<INetworkNode>()
                .OfType<IVendorDeviceNode>()
                .Where(n => m_vendor.Devices.Capabilities.SupportsEthPortEditing(
                    m_deviceDescriptionFactory.Create(n)))
                    .Where(n => !n.IpConflict)
               .Where(n => n.FirmwareVersion != null)
                .Where(n => n.FirmwareVersion.IsValid)
                .Where(n => Nodes.Any(m => m.LldpChassisId.Equals(n.ChassisId)) == false).Any();
        }

        private void RaiseAddCompleted()
        {
            // Copying to a local avoids a race with a handler being removed between the null check
            // and the call.
            var handler = AddCompleted;
            if (handler != null) handler(this, new EventArgs());
        }

        public ICommand MoveUp { get { return new RelayCommand(CommandMoveUp, CommandMoveUpCanExecute); } }

        private bool CommandMoveUpCanExecute()
        {
            return SelectedItems.Count > 0 && !IsBusy;
        }

        private void CommandMoveUp()
        {
            // Walking forwards means a selected block moves up as a unit. For example, if items 1
            // and 2 are selected, item 1 moves to 0 and then item 2 moves to 1. A selected item
            // already at index 0 stays put, as does a selected block touching it.
            for (int i = 0; i < Nodes.Count; i++)
            {
                var node = Nodes[i];
                if (SelectedItems.Contains(node))
                {
                    // n equals i here, because earlier moves in this pass only swap items at lower
                    // indices.
                    int n = Nodes.IndexOf(node);
                    int to = n - 1;
                    if (to >= 0 && !SelectedItems.Contains(Nodes[to]))
                    {
                        Nodes.Move(n, to);
                    }
                }
            }
        }

        public ICommand MoveDown { get { return new RelayCommand(CommandMoveDown, CommandMoveDownCanExecute); } }

        private bool CommandMoveDownCanExecute()
        {
            return SelectedItems.Count > 0 && !IsBusy;
        }

        private void CommandMoveDown()
        {
            // Walking backwards means a selected block moves down as a unit without one moved item
            // jumping past another selected item. A selected item already in the last slot stays
            // put, as does a selected block touching it.
            for (int i = Nodes.Count - 1; i >= 0; i--)
            {
                var item = Nodes[i];
                if (SelectedItems.Contains(item))
                {
                    int n = Nodes.IndexOf(item);
                    int to = n + 1;
                    if (to < Nodes.Count && !SelectedItems.Contains(Nodes[to]))
                    {
                        Nodes.Move(n, to);
                    }
                }
            }
        }

        public ICommand Remove { get { return new RelayCommand(CommandRemove, CommandRemoveCanExecute); } }

        /// <summary>
        /// Raises IsBusy only when the count crosses zero: 0 to 1 and 1 to 0 notify, while 1 to 2
        /// or 2 to 1 do not.
        /// </summary>
        private int BusyCount
        {
            get { return m_busyCount; }
            set
            {
                if (m_busyCount == value) return;
                var oldValue = m_busyCount;
                m_busyCount = value;
                if (oldValue == 0 || value == 0) RaisePropertyChanged(() => IsBusy);
            }
        }

        private bool CommandRemoveCanExecute()
        {
            return SelectedItems.Count > 0 && !IsBusy;
        }

        private void CommandRemove()
        {
            // Walks from the end so RemoveAt(i) only shifts items already visited; each removed
            // node is also dropped from SelectedItems.
            for (int i = Nodes.Count - 1; i >= 0; i--)
            {
                var node = Nodes[i];
                if (SelectedItems.Contains(node))
                {
                    Nodes.RemoveAt(i);
                    SelectedItems.Remove(node);
                }
            }
        }
    }
}
