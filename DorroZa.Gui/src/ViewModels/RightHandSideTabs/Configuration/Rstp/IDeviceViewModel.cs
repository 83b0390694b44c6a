/*
 * Declares the RSTP view of one device: read-only identity and address fields, the editable enable
 * flag and bridge priority, and an observable list of per-port settings.
 */
using System.Collections.ObjectModel;
using DorroZa.Common;
using DorroZa.Gui.ViewModels.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Rstp
{
    public interface IDeviceViewModel : INodeOwner
    {
        LldpChassisId LldpChassisId { get; }
        string LldpChassisIdAsMAC { get; }
        string IPAddress { get; }
        string Netmask { get; }
        string Hostname { get; }
        string Location { get; }

        bool Enable { get; set; }
        int BridgePrio { get; set; }

        ObservableCollection<IPortViewModel> Ports { get; }
    }
}
