/*
 * Builds a Device from a network node, the shared filter source and its ports, passing all three
 * straight through.
 */
using System.Collections.Generic;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter
{
    public class DeviceFactory : IDeviceFactory
    {
        public IDevice Create(IVendorDeviceNode networkNode, IFilterOptionSource filterOptionSource, IEnumerable<IPort> sourcePorts)
        {
            return new Device(networkNode, filterOptionSource, sourcePorts);
        }
    }
}
