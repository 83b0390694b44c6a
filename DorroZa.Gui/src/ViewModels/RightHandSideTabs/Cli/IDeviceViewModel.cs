/*
 * Wraps one vendor device for the CLI tab, with its address, names, a settable busy flag and the
 * last output text.
 */
using System.Net;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Cli
{
    public interface IDeviceViewModel
    {
        IVendorDeviceNode Model { get; }
        bool IsBusy { get; set; }
        IPAddress Address { get; }
        string Hostname { get; }
        string Location { get; }
        string LastOutput { get; set; }
    }
}
