/*
 * Exposes one device node as a device-list row that raises property-change notifications and can
 * be disposed. It offers the node's addressing, chassis id, identity, firmware and backup
 * versions, location, last backup, SNMP state and status. IsSelected is the only member that can
 * be set.
 */
using System;
using System.ComponentModel;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.BottomTabs.DeviceList
{
    public interface IDeviceViewModel : INotifyPropertyChanged, IDisposable
    {
        IDeviceNode NodeModel { get; }

        bool IsIdle { get; }

        string Hostname { get; }

        string IPAddress { get; }

        string SortableIPAddress { get; }

        string SortableNetmask { get; }

        string Netmask { get; }

        LldpChassisId LldpChassisId { get; }

        string LldpChassisIdAsMAC { get; }

        string Family { get; }

        string Model { get; }

        string SerialNumber { get; }

        DorroZa.Common.Version FirmwareVersion { get; }

        DorroZa.Common.Version FirmwareBackupVersion { get; }

        string Location { get; }

        string LastBackup { get; }

        /// <summary>
        /// Three separate booleans cover the accessible, inaccessible and unknown SNMP cases,
        /// alongside SNMPReachable, which is typed as an AccessibilityState.
        /// </summary>
        bool IsSNMPAccessable { get; }

        bool IsSNMPInaccessable { get; }

        bool IsSNMPStateUnknown { get; }

        string Status { get; }

        bool IPConflict { get; }

        /// <summary>
        /// Two filter flags let a row be highlighted or hidden by filtering.
        /// </summary>
        bool IsFilterHighlighted { get; }

        bool IsFilterHidden { get; }

        bool IsSelected { get; set; }

        FrntMode FrntMode { get; }

        AccessibilityState SNMPReachable { get; }

        string SNMPReadCommunity { get; }
    }
}
