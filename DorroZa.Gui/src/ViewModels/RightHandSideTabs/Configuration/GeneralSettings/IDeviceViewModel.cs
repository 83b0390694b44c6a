/*
 * Describes one vendor device in the general settings tab: its address, family, model, location
 * and hostname, the source node, and a settable selection flag.
 */
using System.Net;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings
{
    public interface IDeviceViewModel
    {
        IPAddress Address { get; }
        string Family { get; }
        string Model { get; }
        string Location { get; }
        string Hostname { get; }

        IVendorDeviceNode NetworkNode { get; }

        bool IsSelected { get; set; }
    }
}
