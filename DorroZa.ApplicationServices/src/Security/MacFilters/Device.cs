/*
 * Plain data holders pairing a vendor device node with its ports, where each port carries trunk
 * and enabled flags, a port name and a list of MAC address wildcards.
 */
using System.Collections.Generic;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.Security.MacFilters
{
    public class Device
    {
        public IVendorDeviceNode VendorDeviceNode { get; set; }
        public IList<Port> Ports { get; set; }
    }

    public class Port
    {
        public bool IsTrunk { get; set; }
        public bool IsEnabled { get; set; }
        public SingleTaldeVikPortName PortName { get; set; }
        public IList<MacAddressWildcard> Addresses { get; set; }
    }
}
