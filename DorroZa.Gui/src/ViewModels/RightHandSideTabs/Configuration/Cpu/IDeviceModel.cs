/*
 * Describes one device in the CPU tab. It holds the source node, addressing and naming text, and
 * the lists of units and limit modes to choose from. It also holds the chosen unit, value and
 * mode, and read-only manual and validity flags.
 */
using System.Collections.ObjectModel;
using System.Net;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Cpu
{
    public interface IDeviceModel
    {
        IVendorDeviceNode OriginalNode { get; }
        string IPAddress { get; }
        string Netmask { get; }
        string Hostname { get; }
        string Location { get; }

        ObservableCollection<UnitViewModel> SpeedUnits { get; }
        ObservableCollection<ModeViewModel> LimitModes { get; }

        UnitViewModel SpeedUnit { get; set; }
        /// <summary>
        /// The value is unsigned, so a negative speed cannot be stored.
        /// </summary>
        uint SpeedValue { get; set; }
        ModeViewModel SpeedLimitMode { get; set; }
        bool IsManual {get;}
        bool IsSettingsValid { get; }
    }
}
