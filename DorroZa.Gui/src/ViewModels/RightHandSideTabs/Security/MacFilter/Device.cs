/*
 * Wraps one network node and its ports as a view model for the MAC filter, keeping the ports in a
 * sorted list exposed through a filtered collection view. The constructor copies the ports,
 * attaches ApplyFilter to the view and subscribes to the shared filter source, so a filter change
 * refreshes the view. Merge folds another device's ports into this one by port name and re-sorts
 * only when ports were added, since the plain list gives the view no change notices. Clone and
 * Optimize pass down to each port.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows.Data;
using JetBrains.Annotations;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter
{
    public class Device : WeViewModelBase, IDevice
    {
        public Device(IVendorDeviceNode networkNode, IFilterOptionSource filterOptionSource, IEnumerable<IPort> sourcePorts)
        {
            if (networkNode == null) throw new System.ArgumentNullException(nameof(networkNode));
            if (filterOptionSource == null) throw new System.ArgumentNullException(nameof(filterOptionSource));

            NetworkNode = networkNode;

            m_filterOptionSource = filterOptionSource;
            // Every device, clones included, subscribes to the same source, so one filter change
            // refreshes each device's view.
            m_filterOptionSource.FilterChangedEvent += OnFilterChanged;

            m_ports = sourcePorts.ToList();
            // The view wraps the plain list, which raises no change notices, so any later change
            // to m_ports needs an explicit PortsView.Refresh to show up.
            PortsView = CollectionViewSource.GetDefaultView(m_ports);
            PortsView.Filter = ApplyFilter;

            SortPorts();
        }

        private bool ApplyFilter(object obj)
        {
            // Checked before the cast, so with All every item passes without being treated as an
            // IPort.
            if (m_filterOptionSource.CurrentFilter == FilterOption.Code.All) return true;

            var port = (IPort) obj;
            switch (m_filterOptionSource.CurrentFilter)
            {
                case FilterOption.Code.AccessPorts:
                    return port.ConnectionMode == DorroZa.Services.TaldeVik.Fdb.ConnectionMode.Access;
                case FilterOption.Code.TrunkPortsOnly:
                    return port.ConnectionMode == DorroZa.Services.TaldeVik.Fdb.ConnectionMode.Trunk;
                // Among the defined codes only UnusedPortsOnly reaches this branch.
                default:
                    return port.ConnectionMode == DorroZa.Services.TaldeVik.Fdb.ConnectionMode.Unused;
            }
        }

        private readonly IFilterOptionSource m_filterOptionSource;
        private readonly List<IPort> m_ports;

        [NotNull]
        public IEnumerable<IPort> Ports => m_ports;

        [NotNull]
        public ICollectionView PortsView { get; }

        /// <summary>
        /// The hostname. Derived from <see cref="NetworkNode"/>
        /// </summary>
        [CanBeNull]
        public string Hostname => NetworkNode.Hostname;

        [CanBeNull]
        public string Location => NetworkNode.Location;

        [CanBeNull]
        public IPAddress Address => NetworkNode.IPAddress;

        [CanBeNull]
        public LldpChassisId ChassisId => NetworkNode.ChassisId;

        [NotNull]
        public bool IsDevice => true;

        [NotNull]
        public IVendorDeviceNode NetworkNode { get; }

        private bool m_isLldpEnabled;

        public bool IsLldpEnabled
        {
            get { return m_isLldpEnabled; }
            set
            {
                if (m_isLldpEnabled == value) return;
                m_isLldpEnabled = value;
                RaisePropertyChanged(nameof(IsLldpEnabled));
            }
        }

        private string m_errorMessage;

        public string ErrorMessage
        {
            get => m_errorMessage;
            set
            {
                if (string.Equals(m_errorMessage, value, System.StringComparison.Ordinal)) return;
                m_errorMessage = value;
                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }

        /// <summary>
        /// The clone shares NetworkNode and the filter source but gets a copy of every port; the
        /// initializer runs after the constructor, so the two flags land on an already sorted
        /// device.
        /// </summary>
        public IDevice Clone()
            => new Device(NetworkNode, m_filterOptionSource, m_ports.Select(p => p.Clone()))
            {
                IsLldpEnabled = IsLldpEnabled,
                ErrorMessage = ErrorMessage
            };

        private void OnFilterChanged(FilterOption.Code obj)
        {
            PortsView.Refresh();
        }

        public void Merge(IDevice device)
        {
            var needToSortPorts = false;
            foreach (var port in device.Ports)
            {
                // SingleOrDefault throws InvalidOperationException if two held ports share a name,
                // so port names must stay unique in m_ports. Unmatched ports are cloned so this
                // device never shares port objects with the merged one.
                var existingPort = m_ports.SingleOrDefault(p => Equals(p.PortName, port.PortName));
                if (existingPort == null)
                {
                    m_ports.Add(port.Clone());
                    needToSortPorts = true;
                }
                else
                {
                    existingPort.Merge(port);
                }
            }
            // Both values are overwritten from the incoming device rather than combined.
            IsLldpEnabled = device.IsLldpEnabled;
            ErrorMessage = device.ErrorMessage;
            // Sorting also refreshes the view, which is what makes added ports appear and get
            // filtered; merging into existing ports needs no refresh here.
            if (needToSortPorts) SortPorts();
        }

        public void Optimize()
        {
            foreach (IPort port in m_ports)
            {
                port.Optimize();
            }
        }

        /// <summary>
        /// Orders by port type, then slot with a missing slot counted as 0, then number. E.g. same
        /// type, slot null against slot 1: 0 - 1 = -1, so the slotless port sorts first.
        /// </summary>
        private int OrderPorts(IPort left, IPort right)
        {
            SingleTaldeVikPortName leftName = left.PortName;
            SingleTaldeVikPortName rightName = right.PortName;

            if (leftName.Type != rightName.Type) return (int) leftName.Type - (int) rightName.Type;

            int leftSlot = (int) (leftName.Slot ?? 0);
            int rightSlot = (int) (rightName.Slot ?? 0);
            if (leftSlot != rightSlot) return leftSlot - rightSlot;

            return (int) (leftName.Number - rightName.Number);
        }

        private void SortPorts()
        {
            m_ports.Sort(OrderPorts);
            PortsView.Refresh();
        }
    }
}
