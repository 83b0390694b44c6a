/*
 * Describes a device in the physical network: identity, addressing, SNMP reachability, firmware
 * and inventory data, credentials, ports, port connections and VLAN IDs. Every settable property
 * except LastContactUtc has its own change event. IPAddressChanged passes the node and two
 * addresses, and SNMPReachableChanged passes the node and the new state, while the other events
 * carry no arguments, so their handlers read the property again.
 */
using System;
using System.Collections.Generic;
using Common = DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{
    public interface IDeviceNode : INetworkNode, Common.IAttachedObjectBinder
    {
        /// <summary>
        /// Read-only here; the OEM, vendor and unknown device factories each have an overload that
        /// takes this Guid.
        /// </summary>
        Guid Id { get; }

        void TakeIdentityOf(IDeviceNode node);

        System.Net.IPAddress IPAddress { get; set; }
        event Action<
                IDeviceNode,
                System.Net.IPAddress,
                System.Net.IPAddress> IPAddressChanged;

        bool IpConflict { get; set; }
        event Action IpConflictChanged;

        string Hostname { get; set; }
        event Action HostnameChanged;

        string Location { get; set; }
        event Action LocationChanged;

        bool IsManuallyAdded { get; set; }
        event Action IsManuallyAddedChanged;

        Common.LldpChassisId ChassisId { get; set; }
        event Action ChassisIdChanged;

        event Action ArpMACChanged;
        Common.MacAddress ArpMAC { get; set; }

        AccessibilityState SNMPReachable { get; set; }
        event Action<IDeviceNode, AccessibilityState> SNMPReachableChanged;

        /// <summary>
        /// Has no change event, so updates to it cannot be observed through this interface.
        /// </summary>
        DateTime LastContactUtc { get; set; }

        Common.Version FirmwareVersion { get; set; }
        event Action FirmwareVersionChanged;

        /// <summary>
        /// Read-only, with no change event.
        /// </summary>
        Uri WebUrl { get; }

        System.Net.IPAddress Netmask { get; set; }
        event Action NetmaskChanged;

        string Family { get; set; }
        event Action FamilyChanged;

        string Model { get; set; }
        event Action ModelChanged;

        string SerialNumber { get; set; }
        event Action SerialNumberChanged;

        System.Net.IPAddress DefaultGateway { get; set; }
        event Action DefaultGatewayChanged;

        System.Net.IPAddress ScannedNetwork { get; set; }
        event Action ScannedNetworkChanged;

        System.Net.IPAddress ScannedNetworkMask { get; set; }
        event Action ScannedNetworkMaskChanged;
        
        /// <summary>
        /// Read-only counterpart of SnmpReadCommunity; only the plain property can be set and
        /// raises a change event.
        /// </summary>
        string EffectiveSnmpReadCommunity { get; }

        string SnmpReadCommunity { get; set; }
        event Action SnmpReadCommunityChanged;

        /// <summary>
        /// Read-only counterpart of AdminPassword, which is the property that can be set and raises
        /// the event.
        /// </summary>
        string EffectiveAdminPassword { get; }

        string AdminPassword { get; set; }
        event Action AdminPasswordChanged;

        /// <summary>
        /// A plain enumerable, while Ports and VlanIds are observable collections that report their
        /// own changes.
        /// </summary>
        IEnumerable<IPortConnection> PortConnections { get; }

        System.Collections.ObjectModel.ObservableCollection<IPort> Ports { get; }

        System.Collections.ObjectModel.ObservableCollection<int> VlanIds { get; }
    }
}
