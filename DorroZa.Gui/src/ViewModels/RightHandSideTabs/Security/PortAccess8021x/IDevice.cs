/*
 * Declares one device in the 802.1X tab: identity fields, the node it came from, its RADIUS
 * settings and VLANs, a selection flag, and a MakeTemplate command.
 */
using System.Collections.ObjectModel;
using System.Net;
using System.Windows.Input;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.PortAccess8021x
{
    public interface IDevice
    {
        string Hostname { get; }
        string Location { get; }
        IPAddress IPAddress { get; }
        IVendorDeviceNode DeviceNode { get; }

        // IEEE 802.1X Vlan Security

        IRadiusSettings RadiusSettings { get; set; }
        ObservableCollection<Vlan> Vlans { get; set; }

        bool IsSelected { get; set; }

        ICommand MakeTemplate { get; }
    }
}
