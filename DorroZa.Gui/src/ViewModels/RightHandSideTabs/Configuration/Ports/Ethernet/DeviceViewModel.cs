/*
 * Wraps a vendor device node for display, passing its LLDP chassis ID, addresses, hostname and
 * location through as strings. It also holds the port view models shown for the device; that list
 * starts empty and can be replaced as a whole.
 */
using System;
using System.Collections.ObjectModel;
using System.Net;
using GalaSoft.MvvmLight;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Ethernet {
    public class DeviceViewModel : WeViewModelBase, IDeviceViewModel {
        private ObservableCollection<PortViewModel> m_ports;

        public DeviceViewModel(IVendorDeviceNode node) {
            if (node == null) throw new ArgumentNullException(nameof(node));
            OriginalNode = node;
            m_ports = new ObservableCollection<PortViewModel>();
        }

        public IVendorDeviceNode OriginalNode { get; }
        public String Error => "";


        public LldpChassisId LldpChassisId => OriginalNode.ChassisId;

        /// <summary>
        /// Yields the chassis ID text only when its type is MAC address, and an empty string when
        /// there is no chassis ID or it has another type.
        /// </summary>
        public String LldpChassisIdAsMAC {
            get {
                if (LldpChassisId == null) return "";
                if (LldpChassisId.Type != LldpChassisIdType.MacAddress) return "";

                return LldpChassisId.Value;
            }
        }

        public String IPAddress => OriginalNode.IPAddress.ToString();
        /// <summary>
        /// Unlike IPAddress, a missing netmask becomes an empty string.
        /// </summary>
        public String Netmask => OriginalNode.Netmask?.ToString() ?? "";
        public String Hostname => OriginalNode.Hostname;
        public String Location => OriginalNode.Location;

        public ObservableCollection<PortViewModel> Ports {
            get { return m_ports; }
            set {
                if (Equals(Ports, value))
                    return;
                m_ports = value;
                RaisePropertyChanged(() => Ports);
                RaisePropertyChanged(nameof(Ports));
            }
        }
    }
}
