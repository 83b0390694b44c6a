/*
 * Builds a MAC filter device from its node, the current filter option source and its ports.
 */
using System.Collections.Generic;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter
{
    public interface IDeviceFactory
    {
        IDevice Create(IVendorDeviceNode networkNode, IFilterOptionSource filterOptionSource, IEnumerable<IPort> sourcePorts);
    }
}
