/*
 * Editable view model for one known device in a sortable list. It copies the device's IP address,
 * netmask, hostname, location, gateway and chassis id from the node at construction and keeps the
 * node as Model for comparisons. Validation runs through the IDataErrorInfo indexer: built-in
 * checks for each field come first, then an optional validator supplied by the caller. Hostname,
 * location and gateway are checked only when the vendor's capabilities allow setting them on this
 * device. IP checks look for clashes both within the parent list and across the node's whole
 * network.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using DorroZa.Common;
using VendorBranding;
using DorroZa.Models.PhysicalNetwork;
using System.Net;

namespace DorroZa.Gui.ViewModels.Common
{
    public class DeviceViewModel : WeViewModelBase, IDataErrorInfo, IDeviceViewModel
    {
        private readonly ISortableDeviceListViewModel m_parentList;
        private readonly IVendor m_vendor;
        private readonly Func<IDeviceViewModel, string, string> m_propertyValidator;
        private readonly IDeviceDescriptionFactory m_deviceDescriptionFactory;

        /// <summary>
        /// A null netmask or gateway on the node becomes an empty string, so those edit fields
        /// start blank.
        /// </summary>
        public DeviceViewModel(ISortableDeviceListViewModel parentList, IKnownDeviceNode node, IVendor vendor,
            Func<IDeviceViewModel, string, string> propertyValidator,
            IDeviceDescriptionFactory deviceDescriptionFactory)
        {
            if (parentList == null) throw new ArgumentNullException("parentList");
            if (node == null) throw new ArgumentNullException("node");
            if (vendor == null) throw new ArgumentNullException("vendor");
            if (deviceDescriptionFactory == null) throw new ArgumentNullException("deviceDescriptionFactory");

            m_parentList = parentList;
            m_vendor = vendor;
            m_propertyValidator = propertyValidator;
            m_deviceDescriptionFactory = deviceDescriptionFactory;

            LldpChassisId = node.ChassisId;
            IPAddress = node.IPAddress.ToString();
            Netmask = node.Netmask?.ToString() ?? "";
            Hostname = node.Hostname;
            Location = node.Location;
            DefaultGateway = node.DefaultGateway?.ToString() ?? "";

            Model = node;
        }

        public IKnownDeviceNode Model { get; }
        public ObservableCollection<Issue> Issues { get; } = new ObservableCollection<Issue>();

        public string Error
        {
            // The object-level error is always empty; errors are reported per property through the
            // indexer.
            get { return ""; }
        }

        public string this[string name]
        {
            // Returns the message of the first failing check. A null return, from no validator or
            // from a validator returning null, means the value is valid.
            get
            {
                if (name == "IPAddress")
                {
                    if (!DorroZaValidate.IPAddressString(IPAddress, false)) return "Invalid IP Address.";
                    // This compares strings, so the list check needs exact text. Another view
                    // model with the same text but a different Model is a conflict.
                    var matchingIPs = m_parentList.Devices.Where(d => d.IPAddress == IPAddress);
                    if (matchingIPs.Any(vm => vm.Model != Model)) return "IP address conflicts with another device in this list.";
                    var checkIP = System.Net.IPAddress.Parse(IPAddress);
                    // Parse runs only after the string has passed validation. FindByIp then flags
                    // any other node in the network at that address.
                    var matchingNodes = Model.Network.FindByIp(checkIP);
                    if (matchingNodes.Any(d => d != Model)) return "IP address conflicts with another device in the network.";
                    if (!Equals(checkIP, Model.IPAddress) && CidrAddresses.LinkLocalNetwork.Includes(checkIP))
                        return "Cannot set link local (169.254.0.0/16) IP Address.";
                } 
                else if (SupportsSettingDefaultGateway && name == "DefaultGateway")
                {
                    if (!DorroZaValidate.IPAddressString(DefaultGateway, true)) return "Invalid Default Gateway.";
                } 
                else if (name == "Netmask")
                {
                    if (!DorroZaValidate.IPAddressString(Netmask, false)) return "Invalid Netmask.";
                }
                else if (SupportsSettingHostname && name == "Hostname")
                {
                    if (!DorroZaValidate.Hostname(Hostname, false)) return "Invalid Hostname.";
                }
                else if (SupportsSettingLocation && name == "Location")
                {
                    if (!DorroZaValidate.Location(Location, true)) return "Invalid Location.";
                }

                // Reached when the built-in checks pass, and directly for names not handled above.
                // That includes hostname, location or gateway when the device cannot set them.
                return m_propertyValidator?.Invoke(this, name);
            }
        }

        #region LLDP Chassis Id

        private LldpChassisId m_lldpChassisId;
        public LldpChassisId LldpChassisId
        {
            get { return m_lldpChassisId; }
            set
            {
                if (Equals(LldpChassisId, value)) return;
                m_lldpChassisId = value;
                // The derived MAC text is raised before the id itself.
                RaisePropertyChanged("LldpChassisIdAsMAC");
                RaisePropertyChanged("LldpChassisId");
            }
        }

        public string LldpChassisIdAsMAC
        {
            // Empty for a null chassis id or for any type other than MacAddress; otherwise the raw
            // Value.
            get { return LldpChassisId == null || LldpChassisId.Type != LldpChassisIdType.MacAddress ? "" : LldpChassisId.Value; }
        }

        #endregion

        #region IPAddress

        private string m_iPAddress;
        public string IPAddress
        {
            get { return m_iPAddress; }
            set
            {
                if (m_iPAddress == value) return;
                m_iPAddress = value;
                // Item is the default C# indexer name; raising it with the field tells listeners
                // that the indexer's validation results may have changed.
                RaisePropertyChanged("Item");
                RaisePropertyChanged("IPAddress");
            }
        }

        private string m_netmask;
        public string Netmask
        {
            get { return m_netmask; }
            set
            {
                if (m_netmask == value) return;
                m_netmask = value;
                RaisePropertyChanged("Item");
                RaisePropertyChanged("Netmask");
            }
        }

        #endregion

        #region Hostname

        private string m_hostname;
        public string Hostname
        {
            get { return m_hostname; }
            set
            {
                if (m_hostname == value) return;
                m_hostname = value;
                RaisePropertyChanged("Item");
                RaisePropertyChanged("Hostname");
            }
        }

        /// <summary>
        /// Evaluated on every read: a fresh device description is built from Model and the vendor's
        /// device capabilities are asked. The location and gateway flags work the same way.
        /// </summary>
        public bool SupportsSettingHostname => m_vendor.Devices.Capabilities.SupportsSettingHostname(m_deviceDescriptionFactory.Create(Model));

        #endregion

        #region Location

        private string m_location;
        public string Location
        {
            get { return m_location; }
            set
            {
                if (m_location == value) return;
                m_location = value;
                RaisePropertyChanged("Item");
                RaisePropertyChanged("Location");
            }
        }

        public bool SupportsSettingLocation => m_vendor.Devices.Capabilities.SupportsSettingLocation(m_deviceDescriptionFactory.Create(Model));

        #endregion
        
        #region DefaultGateway

        private string m_defaultGateway;
        public string DefaultGateway
        {
            get { return m_defaultGateway; }
            set
            {
                if (m_defaultGateway == value) return;
                m_defaultGateway = value;
                RaisePropertyChanged("Item");
                RaisePropertyChanged("DefaultGateway");
            }
        }

        public bool SupportsSettingDefaultGateway => m_vendor.Devices.Capabilities.SupportsSettingDefaultGateway(m_deviceDescriptionFactory.Create(Model));

        #endregion
    }
}
