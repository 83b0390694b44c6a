/*
 * Models a network device as an abstract node holding its identity, addressing, credentials, ports
 * and VLAN list. Each setter raises its change event only when the new value differs from the
 * stored one by Equals. The constructor wires most of those events, plus changes to the port and
 * VLAN collections, to the inherited MakeDirty, so edits made through the properties reach it
 * without callers doing so. Ports stay in step with their owning device: adding one points its
 * Device at this node, and removing one clears it. Effective credentials fall back to project or
 * vendor values when the device's own value is null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using VendorBranding;
using DorroZa.Common;
using Version = DorroZa.Common.Version;

namespace DorroZa.Models.PhysicalNetwork
{
    public abstract class DeviceNode : NetworkNode, IDeviceNode
    {
        private Guid                               m_id;
        private readonly IVendor                   m_vendor;
        private Version                            m_firmwareVersion;
        private IPAddress                          m_netmask;
        private string                             m_family;
        private string                             m_model;
        private string                             m_serialNumber;
        private IPAddress                          m_defaultGateway;
        private IPAddress                          m_scannedNetwork;
        private IPAddress                          m_scannedNetworkMask;
        private string                             m_snmpReadCommunity;
        private string                             m_adminPassword;
        private readonly ObservableCollection<IPort>     m_ports = new ObservableCollection<IPort>();
        /// <summary>
        /// Copy of m_ports as it stood after the last change. The collection handler needs it
        /// because a Reset notification carries no OldItems, so this list is the only record of
        /// which ports to detach.
        /// </summary>
        private readonly List<IPort>               m_ownedPorts = new List<IPort>();
        private readonly ObservableCollection<int>       m_vlanIds = new ObservableCollection<int>();
        private IPAddress                          m_ipAddress;
        private string                             m_hostname;
        private string                             m_location;
        private bool                               m_isManuallyAdded;
        private bool                               m_ipConflict;
        private LldpChassisId                      m_chassisId;
        private MacAddress                         m_arpMac;
        private AccessibilityState                 m_snmpReachable;

        protected DeviceNode(Guid                                   id,
                             INetwork                               network,
                             IEnumerable<IPort>                     ports,
                             IEnumerable<Func<INetworkNode, object>> attachedObjectConstructors,
                             IVendor                                vendor)
            : base(network, attachedObjectConstructors)
        {
            if (ports == null)  throw new ArgumentNullException();
            if (vendor == null) throw new ArgumentNullException("vendor");
            m_id     = id;
            m_vendor = vendor;
            // The initial ports are added before the CollectionChanged handler is attached, so
            // they are linked to this device directly and do not call MakeDirty.
            foreach (var port in ports)
            {
                m_ports.Add(port);
                m_ownedPorts.Add(port);
                port.Device = this;
            }
            m_ports.CollectionChanged += (sender, args) =>
                {
                    // Old items are detached before new ones are attached, so a port that appears
                    // in both lists, as in a Move or a Replace with the same port, ends up
                    // pointing at this device. A port already claimed by another device is left
                    // alone.
                    if (args.OldItems != null)
                        foreach (IPort port in args.OldItems)
                            if (port.Device == this)
                                port.Device = null;
                    if (args.NewItems != null)
                        foreach (IPort port in args.NewItems)
                            port.Device = this;
                    // Clear raises Reset with no OldItems. For example, with ports A and B, Clear
                    // leaves m_ports empty; neither A nor B is contained, so both get Device set
                    // to null from the snapshot.
                    if (args.Action == NotifyCollectionChangedAction.Reset)
                        foreach (IPort port in m_ownedPorts)
                            if (!m_ports.Contains(port) && port.Device == this)
                                port.Device = null;
                    // The snapshot is refreshed only after the Reset loop above, which must still
                    // see the previous contents.
                    m_ownedPorts.Clear();
                    m_ownedPorts.AddRange(m_ports);
                    MakeDirty();
                };
            m_vlanIds.CollectionChanged += (sender, args) => MakeDirty();
            // Only the events subscribed here call MakeDirty; LocationChanged,
            // IsManuallyAddedChanged, IpConflictChanged and SNMPReachableChanged are not
            // subscribed in this constructor.
            NetmaskChanged              += MakeDirty;
            FamilyChanged               += MakeDirty;
            ModelChanged                += MakeDirty;
            SerialNumberChanged         += MakeDirty;
            DefaultGatewayChanged       += MakeDirty;
            ScannedNetworkMaskChanged   += MakeDirty;
            ScannedNetworkChanged       += MakeDirty;
            SnmpReadCommunityChanged    += MakeDirty;
            AdminPasswordChanged        += MakeDirty;
            FirmwareVersionChanged      += MakeDirty;
            HostnameChanged             += MakeDirty;
            // IPAddressChanged carries the sender, the old address and the new address, so a
            // lambda adapts it to the parameterless MakeDirty.
            IPAddressChanged            += (sender, o, n) => MakeDirty();
            ChassisIdChanged            += MakeDirty;
            ArpMACChanged               += MakeDirty;
            // Assigned through the property, so SNMPReachableChanged is raised here if the field's
            // default differs from Unknown. LastContactUtc starts at DateTime.MinValue until a
            // contact time is assigned.
            SNMPReachable = AccessibilityState.Unknown;
            LastContactUtc = DateTime.MinValue;
        }

        public Guid Id
        {
            get { return m_id; }
        }

        /// <summary>
        /// Copies only the other node's Id. No event is raised, MakeDirty is not called, and the
        /// other node is left unchanged.
        /// </summary>
        public void TakeIdentityOf(IDeviceNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            m_id = node.Id;
        }

        public event Action FirmwareVersionChanged;
        public Version FirmwareVersion
        {
            get { return m_firmwareVersion; }
            set
            {
                // The static Equals copes with null on either side and otherwise uses the value's
                // own Equals, so assigning an equal value raises nothing and does not call
                // MakeDirty; the setters below follow the same pattern.
                if (!Equals(m_firmwareVersion, value))
                {
                    m_firmwareVersion = value;
                    if (FirmwareVersionChanged != null)
                        FirmwareVersionChanged();
                }
            }
        }



        public event Action NetmaskChanged;
        public IPAddress Netmask
        {
            get { return m_netmask; }
            set
            {
                if (!Equals(m_netmask, value))
                {
                    m_netmask = value;
                    if (NetmaskChanged != null)
                        NetmaskChanged();
                }
            }
        }

        public event Action FamilyChanged;
        public string Family
        {
            get { return m_family; }
            set
            {
                if (!Equals(m_family, value))
                {
                    m_family = value;
                    if (FamilyChanged != null)
                        FamilyChanged();
                }
            }
        }

        public event Action ModelChanged;
        public string Model
        {
            get { return m_model; }
            set
            {
                if (!Equals(m_model, value))
                {
                    m_model = value;
                    if (ModelChanged != null)
                        ModelChanged();
                }
            }
        }

        public event Action SerialNumberChanged;
        public string SerialNumber
        {
            get { return m_serialNumber; }
            set
            {
                if (!Equals(m_serialNumber, value))
                {
                    m_serialNumber = value;
                    if (SerialNumberChanged != null)
                        SerialNumberChanged();
                }
            }
        }

        public event Action DefaultGatewayChanged;
        public IPAddress DefaultGateway
        {
            get { return m_defaultGateway; }
            set
            {
                if (!Equals(m_defaultGateway, value))
                {
                    m_defaultGateway = value;
                    if (DefaultGatewayChanged != null)
                        DefaultGatewayChanged();
                }
            }
        }

        public event Action ScannedNetworkChanged;
        public IPAddress ScannedNetwork
        {
            get { return m_scannedNetwork; }
            set
            {
                if (!Equals(m_scannedNetwork, value))
                {
                    m_scannedNetwork = value;
                    if (ScannedNetworkChanged != null)
                        ScannedNetworkChanged();
                }
            }
        }

        public event Action ScannedNetworkMaskChanged;
        public IPAddress ScannedNetworkMask
        {
            get { return m_scannedNetworkMask; }
            set
            {
                if (!Equals(m_scannedNetworkMask, value))
                {
                    m_scannedNetworkMask = value;
                    if (ScannedNetworkMaskChanged != null)
                        ScannedNetworkMaskChanged();
                }
            }
        }

        public string EffectiveSnmpReadCommunity
        {
            // Falls back to the project-wide community only when the device value is null. It is
            // read through Network.Project.Settings on every access, so a later change to the
            // project setting shows up here.
            get { return SnmpReadCommunity ?? Network.Project.Settings.SnmpReadCommunity; }
        }

        public event Action SnmpReadCommunityChanged;
        /// <summary>
        /// The SNMP read community.  (The "public password")
        /// </summary>
        /// <value>
        /// A string, or <c>null</c> if the device does not have one.
        /// </value>
        public string SnmpReadCommunity
        {
            get { return m_snmpReadCommunity; }
            set
            {
                if (!Equals(m_snmpReadCommunity, value))
                {
                    m_snmpReadCommunity = value;
                    if (SnmpReadCommunityChanged != null)
                        SnmpReadCommunityChanged();
                }
            }
        }

        public string EffectiveAdminPassword
        {
            // A null AdminPassword falls back to the vendor's value for the current Model and
            // FirmwareVersion. The lookup runs again on every read, so it follows changes to
            // either property.
            get { return AdminPassword ?? m_vendor.Devices.AdminPassword(Model, FirmwareVersion); }
        }

        public event Action AdminPasswordChanged;
        /// <summary>
        /// The HTTP administrator account's password.
        /// </summary>
        /// <value>
        /// A string, or <c>null</c> if the device does not have an admin account for
        /// which we have a password defined.
        /// </value>
        public string AdminPassword
        {
            get { return m_adminPassword; }
            set
            {
                if (!Equals(m_adminPassword, value))
                {
                    m_adminPassword = value;
                    if (AdminPasswordChanged != null)
                        AdminPasswordChanged();
                }
            }
        }

        public IEnumerable<IPortConnection> PortConnections
        {
            // A deferred LINQ query evaluated on each enumeration, so it reflects the ports and
            // their connections at that moment and skips ports with no connection.
            get { return m_ports.Where(port => port.PortConnection != null).Select(port => port.PortConnection); }
        }
        public ObservableCollection<IPort> Ports
        {
            get { return m_ports; }
        }

        public Uri WebUrl
        {
            // Built fresh from the current IPAddress on every read.
            get { return new Uri(string.Format("https://{0}/", IPAddress)); }
        }

        public ObservableCollection<int> VlanIds
        {
            get { return m_vlanIds; }
        }

        public event Action<IDeviceNode, IPAddress, IPAddress> IPAddressChanged;
        public IPAddress IPAddress 
        {
            get { return m_ipAddress; }
            set
            {
                if (!Equals(m_ipAddress, value))
                {
                    // The old address is captured before it is overwritten, so handlers receive
                    // both the previous and the new value.
                    var old = m_ipAddress;
                    m_ipAddress = value; 
                    if (IPAddressChanged != null)
                        IPAddressChanged(this, old, value);
                }
            }
        }

        public event Action IpConflictChanged;
        public virtual bool IpConflict
        {
            get { return m_ipConflict; }
            set
            {
                if (m_ipConflict != value)
                {
                    m_ipConflict = value;
                    // Raising a conflict resets SNMP reachability to Unknown before
                    // IpConflictChanged fires, so SNMPReachableChanged goes out first and
                    // listeners see the reset state. Clearing the conflict leaves reachability as
                    // it was.
                    if (value)
                    {
                        SNMPReachable = AccessibilityState.Unknown;
                    }
                    if (IpConflictChanged != null)
                        IpConflictChanged();
                }
            }
        }

        public event Action HostnameChanged;
        /// <summary>
        /// The configured sysName for the device.
        /// </summary>
        /// <value>
        /// Max 64 characters, or <c>null</c> if unknown.
        /// </value>
        public string Hostname
        {
            get { return m_hostname; }
            set
            {
                if (!Equals(m_hostname, value))
                {
                    m_hostname = value;
                    if (HostnameChanged != null)
                        HostnameChanged();
                }
            }
        }

        public event Action LocationChanged;
        /// <summary>
        /// The configured sysLocation for the device.
        /// </summary>
        /// <value>
        /// Max 255 characters, or <c>null</c> if unknown.
        /// </value>
        public string Location
        {
            get { return m_location; }
            set
            {
                if (!Equals(m_location, value))
                {
                    m_location = value;
                    if (LocationChanged != null)
                        LocationChanged();
                }
            }
        }

        public event Action IsManuallyAddedChanged;
        public bool IsManuallyAdded
        {
            get { return m_isManuallyAdded; }
            set
            {
                if (value != m_isManuallyAdded)
                {
                    m_isManuallyAdded = value;
                    if (IsManuallyAddedChanged != null)
                        IsManuallyAddedChanged();
                }
            }
        }

        public event Action ChassisIdChanged;
        public LldpChassisId ChassisId
        {
            get { return m_chassisId; }
            set
            {
                if (!Equals(m_chassisId, value))
                {
                    m_chassisId = value;
                    if (ChassisIdChanged != null)
                        ChassisIdChanged();
                }
            }
        }

        public event Action ArpMACChanged;
        public MacAddress ArpMAC
        {
            get { return m_arpMac; }
            set
            {
                if (!Equals(m_arpMac, value))
                {
                    m_arpMac = value;
                    if (ArpMACChanged != null)
                        ArpMACChanged();
                }
            }
        }

        public event Action<IDeviceNode, AccessibilityState> SNMPReachableChanged;
        public AccessibilityState SNMPReachable
        {
            get { return m_snmpReachable; }
            set
            {
                // An enum compared with !=, so only a real change raises SNMPReachableChanged,
                // which passes this node and the new state.
                if (m_snmpReachable != value)
                {
                    m_snmpReachable = value;
                    if (SNMPReachableChanged != null)
                        SNMPReachableChanged(this, value);
                }
            }
        }

        public DateTime LastContactUtc { get; set; }
    }
}
