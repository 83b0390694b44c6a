/*
 * Backs the Frnt settings of one device. It turns the status's available ports into port view
 * models, builds a coupling view model for each, and preselects ports M and N, the focal-point and
 * enabled flags and the coupling uplinks from any existing configuration. Choosing port M or N
 * reruns UpdateCouplings, so the chosen ports cannot also serve as couplings. Validation goes to
 * the shared topology through IDataErrorInfo: the indexer asks it for port errors and ErrorMessage
 * asks for device errors. Changes and topology status changes end in RaiseAllPropertiesChanged,
 * and four Action events let outside code react.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using DorroZa.Common;
using DorroZa.Gui.ViewModels.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik;
using DorroZa.Services.TaldeVik.Frnt;
using Port = DorroZa.Services.TaldeVik.Frnt.Port;
using VendorBranding;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt
{
    public class DeviceViewModel : WeViewModelBase, IDataErrorInfo, IDeviceViewModel, INodeOwner
    {
        #region member fields

        private IPortViewModel m_selectedPortM;
        private IPortViewModel m_selectedPortN;
        private readonly ICouplingViewModelFactory m_couplingViewModelFactory;
        private readonly IVendor m_vendor;
        private readonly IDeviceDescriptionFactory m_deviceDescriptionFactory;

        private ITopology m_topology;

        /// <summary>
        /// Ports offered for selection. After construction the list ends with one null entry that
        /// has no coupling.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<IPortViewModel> m_availablePorts;

        #endregion

        public DeviceViewModel
        (
            IVendorDeviceNode node, 
            Status status, 
            ICouplingViewModelFactory couplingViewModelFactory, 
            IPortViewModelFactory portViewModelFactory, 
            ITopology topology, 
            IVendor vendor, 
            IDeviceDescriptionFactory deviceDescriptionFactory
        ) 
        {
            if (node == null) throw new ArgumentNullException("node");
            if (status == null) throw new ArgumentNullException("status");
            if (couplingViewModelFactory == null) throw new ArgumentNullException("couplingViewModelFactory");
            if (portViewModelFactory == null) throw new ArgumentNullException("portViewModelFactory");
            if (topology == null) throw new ArgumentNullException("topology");
            if (vendor == null) throw new ArgumentNullException("vendor");
            if (deviceDescriptionFactory == null) throw new ArgumentNullException("deviceDescriptionFactory");

            Couplings = new ObservableCollection<ICouplingViewModel>();

            Model = node;
            m_couplingViewModelFactory = couplingViewModelFactory;
            m_vendor = vendor;
            m_deviceDescriptionFactory = deviceDescriptionFactory;

            Topology = topology;

            // Each port's aggregate parent is looked up in the full status list, so a component
            // port knows which aggregate holds it before its view model exists.
            m_availablePorts = new ObservableCollection<IPortViewModel>(status.AvailablePorts.Select(p => portViewModelFactory.Create(p, GetAggregateParent(p, status.AvailablePorts))));

            // Create couplings.
            foreach (var port in m_availablePorts)
            {
                // This runs before the null entry is appended. As a result every coupling has a
                // real port, and UpdateCouplings can read c.Port without a null check.
                AddCouplingViewModel(port);
            }

            // Select values.
            if (status.Configuration != null)
            {
                // These are assigned to the fields, not the properties, so no change events or
                // coupling updates fire yet. A name with no match leaves the selection null. The
                // lookups also run before the null entry exists, so p is never null here.
                m_selectedPortM = m_availablePorts.FirstOrDefault(p => p.PortName.Equals(status.Configuration.PortMName));
                m_selectedPortN = m_availablePorts.FirstOrDefault(p => p.PortName.Equals(status.Configuration.PortNName));

                // Enabled is true for the Member and FocalPoint modes; any other mode leaves the
                // device disabled. Both go through their setters, but no outside handler can be
                // subscribed to the events yet.
                FocalPoint = status.Configuration.Mode == FrntMode.FocalPoint;
                Enabled = status.Configuration.Mode == FrntMode.Member || status.Configuration.Mode == FrntMode.FocalPoint;

                if (status.Configuration.Coupling != null)
                {
                    // Each configured uplink marks its port's coupling as used and copies its
                    // priority. Uplinks naming a port that is not in the status are skipped.
                    foreach (var uplink in status.Configuration.Coupling.Uplinks)
                    {
                        // Get coupling.
                        var coupling = Couplings.FirstOrDefault(n => Equals(n.Port.PortName, uplink.PortName));

                        // Should never happen, but still we want to catch this case.
                        if (coupling == null)
                            continue;

                        // Set values.
                        coupling.RiCo = true;
                        coupling.Priority = uplink.Priority;
                    }
                }

                // This runs once after both fields are set, so couplings on port M or N start
                // unavailable. The else branch skips it and leaves each coupling's Available
                // untouched.
                UpdateCouplings();
            }
            else
            {
                FocalPoint = false;
                m_selectedPortM = null;
                m_selectedPortN = null;
                Enabled = false;
            }

            // Makes us always have a Dual Uplink.
            m_availablePorts.Add(null);            
        }

        /// <summary>
        /// Returns the aggregate whose component list holds a port with this port's name. It
        /// returns null for aggregates themselves and for ports in no aggregate. Example: port "3"
        /// with aggregate "A" listing components "3" and "4" gives "A". If two aggregates list it,
        /// the first in the list wins.
        /// </summary>
        private AggregatePort GetAggregateParent(Port port, IList<Port> availablePorts)
        {
            // Port is not a child to port.
            if (port is AggregatePort)
                return null;

            // Get aggregate node that this port belongs to.
            return availablePorts.OfType<AggregatePort>().FirstOrDefault(aggregatePort => aggregatePort.ComponentPorts.Any(cp => Equals(cp.Name, port.Name)));
        }

        private void AddCouplingViewModel(IPortViewModel port)
        {
            var couplingViewModel = m_couplingViewModelFactory.Create(port);
            // Toggling RiCo re-notifies both port selections, so their bindings read them again
            // and re-run the indexer's validation.
            couplingViewModel.RiCoChanged += (sender, args) =>
            {
                RaisePropertyChanged(() => SelectedPortM);
                RaisePropertyChanged(() => SelectedPortN);
            };
            Couplings.Add(couplingViewModel);
        }

        #region Implementation of IDataTemplateViewModel

        public IVendorDeviceNode Model { get; }

        #endregion

        #region Implementation of IDeviceViewModel

        public bool Enabled
        {
            get
            {
                return m_enabled;
            }
            set
            {
                if (m_enabled == value)
                    return;

                m_enabled = value;
                // Both port selections are re-notified so their bindings re-run validation.
                // RaiseAllPropertiesChanged at the end then refreshes everything else.
                RaisePropertyChanged("SelectedPortM");
                RaisePropertyChanged("SelectedPortN");
                RaisePropertyChanged("Enabled");

                EnabledChanged?.Invoke();
                RaiseAllPropertiesChanged();
            }
        }

        public string Error
        {
            // The object-level error is always empty. Per-property errors come from the indexer,
            // and device errors come from ErrorMessage.
            get { return ""; }
        }

        public LldpChassisId LldpChassisId => Model.ChassisId;

        /// <summary>
        /// Empty unless a chassis id exists and is of MAC address type, so other id kinds never
        /// show as a MAC.
        /// </summary>
        public string LldpChassisIdAsMAC => LldpChassisId == null || LldpChassisId.Type != LldpChassisIdType.MacAddress ? "" : LldpChassisId.Value;

        public IPAddress IPAddress => Model.IPAddress;

        public IPAddress Netmask => Model.Netmask;

        public string Hostname => Model.Hostname;

        public string Location => Model.Location;

        public ObservableCollection<IPortViewModel> AvailablePorts => m_availablePorts;

        /// <summary>
        /// Evaluated on every read: a fresh device description is built from the node and passed to
        /// the vendor's capability check.
        /// </summary>
        public bool SupportsCouplingEditing => m_vendor.Devices.Capabilities.SupportsRingCouplingEditing(m_deviceDescriptionFactory.Create(Model));

        private bool m_focalPoint;
        private bool m_enabled;

        public bool FocalPoint
        {
            get
            {
                return m_focalPoint;
            }
            set
            {
                if (m_focalPoint == value)
                    return;

                m_focalPoint = value;
                RaisePropertyChanged("FocalPoint");

                FocalPointChanged?.Invoke();
                RaiseAllPropertiesChanged();
            }
        }

        public IPortViewModel SelectedPortM
        {
            get
            {
                return m_selectedPortM;
            }
            set
            {
                // Compared with Equals, so selecting the same port again is a no-op. After
                // storing, UpdateCouplings frees the old port's coupling and blocks the new one. N
                // is re-notified so its validation is read again.
                if (Equals(m_selectedPortM, value))
                    return;

                m_selectedPortM = value;
                RaisePropertyChanged("SelectedPortM");
                UpdateCouplings();
                RaisePropertyChanged(() => SelectedPortN);

                SelectedPortMChanged?.Invoke();
                RaiseAllPropertiesChanged();
            }
        }

        void UpdateCouplings()
        {
            foreach (var c in Couplings)
            {
                // A coupling is available only if its port is not dual-homing and its name matches
                // neither selected port. Example: with M = "1" and N = "2", couplings on "1" and
                // "2" become unavailable, and "3" stays available unless it is dual-homing. With
                // both selections null, only dual-homing ports are blocked.
                c.Available = !c.Port.IsDualhoming &&
                              (m_selectedPortM == null || m_selectedPortM != null && !c.Port.PortName.Equals(m_selectedPortM.PortName)) &&
                              (m_selectedPortN == null || m_selectedPortN != null && !c.Port.PortName.Equals(m_selectedPortN.PortName));
            }
        }

        public IPortViewModel SelectedPortN
        {
            get
            {
                return m_selectedPortN;
            }
            set
            {
                // Mirrors SelectedPortM: the same port is a no-op; otherwise coupling availability
                // is recomputed and M is re-notified.
                if (Equals(m_selectedPortN, value))
                    return;

                m_selectedPortN = value;
                RaisePropertyChanged("SelectedPortN");
                UpdateCouplings();
                RaisePropertyChanged(() => SelectedPortM);

                SelectedPortNChanged?.Invoke();
                RaiseAllPropertiesChanged();
            }
        }

        public string this[string name]
        {
            get
            {
                // The boolean tells the topology which port to check, true for M and false for N.
                // Any other property name yields null, which means no error.
                string result = null;

                if (name == "SelectedPortM")
                {
                    result = m_topology.GetPortErrorMessage(this, true);
                }
                else if (name == "SelectedPortN")
                {
                    result = m_topology.GetPortErrorMessage(this, false);
                }

                return result;
            }
        }

        public ObservableCollection<ICouplingViewModel> Couplings { get; }

        public ITopology Topology
        {
            get
            {
                return m_topology;
            }
            set
            {
                if (Equals(m_topology, value))
                    return;

                // Unsubscribing from the old topology first keeps it from calling this view model
                // after the swap. During construction the field is still null, so only the
                // subscribe runs.
                if (m_topology != null)
                    m_topology.StatusChanged -= OnTopologyStatusChanged;

                m_topology = value;
                // "Item" is the indexer's property name, so this makes bindings re-run the
                // per-port validation against the new topology.
                RaisePropertyChanged("Item");
                RaisePropertyChanged("ErrorMessage");
                RaisePropertyChanged("HasErrorMessage");
                RaisePropertyChanged("Topology");

                if (m_topology != null)
                    m_topology.StatusChanged += OnTopologyStatusChanged;

                RaiseAllPropertiesChanged();
            }
        }

        private void OnTopologyStatusChanged()
        {
            RaiseAllPropertiesChanged();
        }

        public event Action SelectedPortMChanged;

        public event Action SelectedPortNChanged;

        public event Action FocalPointChanged;

        public event Action EnabledChanged;

        #endregion

        #region Error messages

        public bool HasErrorMessage => ErrorMessage != null;

        /// <summary>
        /// The topology is asked on every read, and HasErrorMessage calls it again. A null result
        /// means no device error.
        /// </summary>
        public string ErrorMessage => m_topology.GetDeviceErrorMessage(this);

        #endregion
    }
}
