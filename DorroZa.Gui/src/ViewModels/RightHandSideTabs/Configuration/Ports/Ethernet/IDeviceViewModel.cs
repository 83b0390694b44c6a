/*
 * Describes one device in the Ethernet ports tab. It holds addressing and naming text, an
 * observable list of port view models, the LLDP chassis ID as a value and as MAC text, an error
 * string and the source node.
 */
using System.Collections.ObjectModel;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Ethernet
{
    public interface IDeviceViewModel
    {
        string IPAddress { get; }
        string Netmask { get; }
        string Hostname { get; }
        string Location { get; }

        ObservableCollection<PortViewModel> Ports { get; }

        string LldpChassisIdAsMAC { get;}
        LldpChassisId LldpChassisId { get; }
        string Error { get; }

        IVendorDeviceNode OriginalNode { get; }
    }
}
