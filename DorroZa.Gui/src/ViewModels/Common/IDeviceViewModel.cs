/*
 * Exposes an editable device for a sortable list. Its chassis id, address, netmask, hostname,
 * location and gateway can all be set. Three Supports flags report whether hostname, location and
 * gateway can be set, and Issues is an observable collection.
 */
using System.Collections.ObjectModel;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Common
{
    public interface IDeviceViewModel
    {
        IKnownDeviceNode Model { get; }

        LldpChassisId LldpChassisId { get; set; }

        string LldpChassisIdAsMAC { get; }

        string IPAddress { get; set; }

        string Netmask { get; set; }

        string Hostname { get; set; }

        bool SupportsSettingHostname { get; }

        string Location { get; set; }

        bool SupportsSettingLocation { get; }

        string DefaultGateway { get; set; }

        bool SupportsSettingDefaultGateway { get; }

        ObservableCollection<Issue> Issues { get; }
    }
}
