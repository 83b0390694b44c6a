/*
 * Declares one device's SNMP settings: read-only identity fields, an editable enable flag,
 * community strings and three trap hosts, with SupportsThirdTrapHost reporting whether the third
 * applies, plus the source node.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Snmp
{
    public interface IDeviceViewModel
    {
        IVendorDeviceNode OriginalNode { get; }

        string IpAddress { get; }
        string Hostname { get; }
        string Location { get; }

        bool SnmpEnabled { get; set; }
        string ReadCommunity { get; set; }
        string WriteCommunity { get; set; }
        string TrapCommunity { get; set; }
        string TrapHost1 { get; set; }
        string TrapHost2 { get; set; }
        string TrapHost3 { get; set; }

        bool SupportsThirdTrapHost { get; }
    }
}
