/*
 * Declares one device in the MAC filter scan results: its ports plus a sortable, filterable view
 * of them, identity fields, LLDP state and an error message. Clone, Merge and Optimize match the
 * same operations on ports and scan results.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter
{
    public interface IDevice
    {
        IEnumerable<IPort> Ports { get; }
        ICollectionView PortsView { get; }
        string Hostname { get; }
        string Location { get; }
        IPAddress Address { get; }
        LldpChassisId ChassisId { get; }
        bool IsDevice { get; }
        IVendorDeviceNode NetworkNode { get; }
        bool IsLldpEnabled { get; set; }
        string ErrorMessage { get; set; }

        IDevice Clone();
        void Merge(IDevice device);
        void Optimize();
    }
}
