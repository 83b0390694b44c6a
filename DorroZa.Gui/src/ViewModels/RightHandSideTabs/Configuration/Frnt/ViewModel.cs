/*
 * Lists the devices that support this configuration and loads each device's current settings
 * asynchronously. One topology checker watches the shared Devices collection; it gates Apply and
 * supplies the error message. The checker is rebuilt when the project changes or
 * AllowHorseshoeConfiguration toggles, and every device view model receives that same instance.
 * Apply asks for confirmation, builds one configuration per device model and sends them all in one
 * call. Asynchronous results are handled on the UI task scheduler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using GalaSoft.MvvmLight.CommandWpf;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Frnt;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Services.TaldeVik.Frnt;
using DorroZa.Models.PhysicalNetwork;
using static System.Windows.MessageBoxButton;
using static System.Windows.MessageBoxImage;
using static System.Windows.MessageBoxResult;
using VendorBranding;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt
{
    public class ViewModel : Common.CfgNodeListViewModelBase<IDeviceViewModel>, IViewModel
    {
        private readonly IService m_frntService;
        private readonly IDialogService m_dialogService;
        private readonly IViewModelFactory m_viewModelFactory;
        private readonly ITopologyFactory m_topologyFactory;
        private ITopology m_topology;
        /// <summary>
        /// Chooses between the bus topology (true) and the lax topology (false) whenever the
        /// topology is rebuilt.
        /// </summary>
        private bool m_allowHorseshoeConfiguration;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;

        /// <summary>
        /// The filter handed to the base class decides which devices appear, using the vendor's
        /// capability check on each device's description.
        /// </summary>
        public ViewModel(ISelectionService selectionService,
                         IService frntService,
                         IDialogService dialogService,
                         IGlobalState globalState,
                         IViewModelFactory viewModelFactory,
                         ITopologyFactory topologyFactory,
                         IVendor vendor,
                         IDeviceDescriptionFactory deviceDescriptionFactory,
                         IUIThreadSynchronizer uiThreadSynchronizer)
            : base(selectionService, globalState, d => vendor.Devices.Capabilities.SupportsFrntEditing(deviceDescriptionFactory.Create(d)))
        {
            if (frntService == null) throw new ArgumentNullException(nameof(frntService));
            if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));
            if (viewModelFactory == null) throw new ArgumentNullException(nameof(viewModelFactory));
            if (topologyFactory == null) throw new ArgumentNullException(nameof(topologyFactory));
            if (vendor == null) throw new ArgumentNullException(nameof(vendor));
            if (deviceDescriptionFactory == null) throw new ArgumentNullException(nameof(deviceDescriptionFactory));
            if (uiThreadSynchronizer == null) throw new ArgumentNullException(nameof(uiThreadSynchronizer));

            m_frntService = frntService;
            m_dialogService = dialogService;
            m_viewModelFactory = viewModelFactory;
            m_topologyFactory = topologyFactory;
            m_uiThreadSynchronizer = uiThreadSynchronizer;

            // HasAddedDevices is computed, so it must be re-announced on every add or remove.
            Devices.CollectionChanged += (sender, args) => RaisePropertyChanged(() => HasAddedDevices); // Added or removed devices
            UpdateTopologyObject();

            AllowOrdering = false;
        }

        protected override void OnProjectChanged(IProject obj)
        {
            base.OnProjectChanged(obj);
            // A new project has a different physical network, and the old topology is still bound
            // to the previous one.
            UpdateTopologyObject();
        }

        protected override void Add(IVendorDeviceNode vendorDevice)
        {
            try
            {
                // The continuation decrements Count whatever the outcome. It runs on the UI
                // scheduler so that Devices and OperationStatus are changed on the UI thread. A
                // cancelled read only decrements Count: no device is added and no status is shown.
                m_frntService.GetStatus(vendorDevice, CancellationToken.None).ContinueWith(t =>
                    {
                        --Count;
                        if (t.Status == TaskStatus.RanToCompletion)
                        {
                            // The new device view model receives whichever topology is current
                            // when the read completes.
                            Devices.Add(m_viewModelFactory.Create(vendorDevice, t.Result, m_topology));
                        }
                        else if (t.Status == TaskStatus.Faulted && t.Exception != null)
                        {
                            vendorDevice.OperationStatus = $"Failed to read FRNT configuration: {t.Exception.UnpackSingleAggregatedOrSelf().Message}";
                        }
                    }, m_uiThreadSynchronizer.UITaskScheduler);
            }
            catch (Exception e)
            {
                // This handles exceptions thrown before a task exists. Count is still decremented,
                // so it drops by one for every Add in both paths.
                vendorDevice.OperationStatus = $"Failed to read FRNT configuration: {e.Message}";
                --Count;
            }
        }

        protected override bool CommandApplyCanExecute()
        {
            if (!base.CommandApplyCanExecute()) return false;
            // Apply also requires the topology to be valid, so any recorded port error disables
            // it.
            return m_topology.IsValid;
        }

        /// <summary>
        /// Disabled devices map to null. Enabled devices get FocalPoint or Member mode and their
        /// selected port names. A Coupling is added only when at least one coupling has RiCo set;
        /// for example, three couplings with two RiCo give two uplinks, each carrying its port name
        /// and priority.
        /// </summary>
        private DorroZa.Services.TaldeVik.Frnt.Configuration MakeConfigurationObject(IDeviceViewModel deviceViewModel)
        {
            DorroZa.Services.TaldeVik.Frnt.Configuration configuration = null;
            if (deviceViewModel.Enabled)
            {
                configuration = new DorroZa.Services.TaldeVik.Frnt.Configuration()
                {
                    Mode = (deviceViewModel.Enabled
                        ? (deviceViewModel.FocalPoint ? FrntMode.FocalPoint : FrntMode.Member)
                        : FrntMode.Disabled),
                    PortMName = (deviceViewModel.Enabled && deviceViewModel.SelectedPortM != null) ? deviceViewModel.SelectedPortM.PortName : null,
                    PortNName = (deviceViewModel.Enabled && deviceViewModel.SelectedPortN != null) ? deviceViewModel.SelectedPortN.PortName : null,
                    Coupling = null
                };
                if (deviceViewModel.Couplings.Any(coupling => coupling.RiCo))
                {
                    configuration.Coupling = new Coupling();
                    foreach (var coupling in deviceViewModel.Couplings.Where(coupling => coupling.RiCo))
                    {
                        configuration.Coupling.Uplinks.Add(new Uplink() { PortName = coupling.Port.PortName, Priority = coupling.Priority });
                    }
                }
            }
            return configuration;
        }

        protected override void CommandApply()
        {
            if (Devices == null) return;

            // With more than one device, apply is refused until DorroZa's own connection to the
            // network is known.
            if (Devices.Count > 1 && !DorroZaPositionIsKnown)
            {
                m_dialogService.MessageBox("It is not known where DorroZa connects to your network. Either wait for DorroZa to discover the connection, or add the connection manually.", "Error", System.Windows.MessageBoxButton.OK, Hand);
                return;
            }

            // The warning appears only when some device is enabled and none of the enabled devices
            // is a focal point. Only an explicit No cancels here.
            if (Devices.Any(n => n.Enabled) && !Devices.Where(n => n.Enabled).Any(n => n.FocalPoint))
                if (m_dialogService.MessageBox("No focal point has been set. Is this correct?", "Warning",
                    YesNo, Question) == No)
                    return;
            
            const string advisoryObserve = "\r\nObserve: Any coupling ports will have RSTP turned off.";

            // The count includes disabled devices. For example, three listed devices with one
            // disabled still read "3 devices". The note about coupling ports is added if any
            // device has a RiCo coupling.
            var msg = $"You are about to apply FRNT settings to {Devices.Count} devices." +
                      (Devices.Any(n => n.Couplings.Any(c => c.RiCo)) ? advisoryObserve : "") + "\r\n\r\nDo you wish to continue?";

            // No is the default button, and any answer other than Yes cancels.
            if (m_dialogService.MessageBox(msg, "Confirm", YesNo, No, Question) != Yes)
                return;

            // IsBusy stays true until the continuation or the catch clears it, and while it is set
            // CanProposePorts returns false.
            IsBusy = true;

            try
            {
                // Every device is included: disabled ones are mapped to a null configuration.
                // ToDictionary throws on a repeated Model, and the catch below handles that. Only
                // a fault is reported; a cancelled task just clears IsBusy.
                m_frntService.ApplyConfigurations(Network, Devices.ToDictionary(d => d.Model, MakeConfigurationObject)).ContinueWith(t =>
                {
                    IsBusy = false;
                    if (t.Status == TaskStatus.Faulted && t.Exception != null)
                        m_dialogService.MessageBox($"Failed to apply FRNT configuration: {t.Exception.UnpackSingleAggregatedOrSelf().Message}", "Error", System.Windows.MessageBoxButton.OK, Hand);
                }, m_uiThreadSynchronizer.UITaskScheduler);                
            }
            catch (Exception e)
            {
                // A synchronous failure clears IsBusy here, because the continuation was never
                // attached.
                IsBusy = false;
                m_dialogService.MessageBox($"Failed to apply FRNT configuration: {e.Message}", "Error", System.Windows.MessageBoxButton.OK, Hand);
            }
        }

        public bool AllowHorseshoeConfiguration
        {
            get { return m_allowHorseshoeConfiguration; }
            set
            {
                if (m_allowHorseshoeConfiguration == value) return;

                m_allowHorseshoeConfiguration = value;
                RaisePropertyChanged(nameof(AllowHorseshoeConfiguration));

                // Toggling the flag swaps between the bus and lax checks and re-assigns the
                // topology on every device.
                UpdateTopologyObject();
            }
        }

        public bool HasAddedDevices => Devices.Any();

        /// <summary>
        /// True as soon as the network holds any connection of that type.
        /// </summary>
        private bool DorroZaPositionIsKnown => Network.Connections.OfType<IDorroZaConnection>().Any();

        public ICommand ProposePorts => new RelayCommand(DoProposePorts, CanProposePorts);

        private bool CanProposePorts()
        {
            if (IsBusy) return false;
            if (Devices == null || Devices.Count == 0) return false; // Nothing to set values to 

            // True if any device has a port that is connected
            return Devices.Any(n => n.Model != null && n.Model.Ports.Any(m => m.PortConnection != null));
        }

        /// <summary>
        /// For each device, the other devices are visited in list order, and the first direct
        /// connection to each one contributes this device's end of the link. The first port found
        /// becomes M and the second becomes N. For example, if A links to B on port 1 and to C on
        /// port 3, A gets M = port 1 and N = port 3. A device with no links is left unchanged.
        /// </summary>
        private void DoProposePorts()
        {
            foreach (var nodeViewModel in Devices)
            {
                var node = nodeViewModel.Model;
                var ports = new List<IPort>();

                if (node.Ports != null)
                {
                    foreach (var otherNodeViewModel in Devices.Where(n => n != nodeViewModel)) // Loop through the other devices
                    {
                        var otherNode = otherNodeViewModel.Model;
                        var connection = node.PortConnections.FirstOrDefault(pc => pc.SourcePort.Device == otherNode || pc.TargetPort.Device == otherNode);
                        if (connection != null)
                        {
                            // If the other device is at the source end, this device's port is the
                            // target, and the other way round.
                            ports.Add((connection.SourcePort.Device == otherNode) ? connection.TargetPort : connection.SourcePort);
                        }
                    }
                }
                // Ports are matched by name against AvailablePorts. A found port with no match
                // there sets the selection to null.
                if(ports.Count > 0) nodeViewModel.SelectedPortM = nodeViewModel.AvailablePorts.FirstOrDefault(p => Equals(p.PortName, ports[0].Name));
                if (ports.Count > 1) nodeViewModel.SelectedPortN = nodeViewModel.AvailablePorts.FirstOrDefault(p => Equals(p.PortName, ports[1].Name));
            }
        }

        public ICommand EnableAll => new RelayCommand(DoEnableAll, CanEnableAll);

        private void DoEnableAll()
        {
            var candidates = Devices.Where(n => !n.Enabled);
            foreach (var candidate in candidates)
            {
                candidate.Enabled = true;
            }
        }

        private bool CanEnableAll()
        {
            return Devices.Any(n => !n.Enabled);
        }

        private void UpdateTopologyObject()
        {
            // The old topology is unsubscribed so it can no longer overwrite ErrorMessage once
            // replaced.
            if (m_topology != null) m_topology.StatusChanged -= OnTopologyStatusChanged;
            m_topology = AllowHorseshoeConfiguration ? m_topologyFactory.CreateBusTopology(Devices) : m_topologyFactory.CreateLaxTopology(Devices);
            // Every device shares the single current topology instance.
            foreach (var n in Devices)
                n.Topology = m_topology;
            if (m_topology != null) m_topology.StatusChanged += OnTopologyStatusChanged;
            UpdateErrorMessage();
        }

        private void OnTopologyStatusChanged()
        {
            UpdateErrorMessage();
        }

        private void UpdateErrorMessage()
        {
            // ErrorMessage is null while the topology is valid. Otherwise it holds the topology's
            // overall message.
            ErrorMessage = m_topology.IsValid ? null : m_topology.GetErrorMessage();
        }
    }
}
