/*
 * Creates scan results either with no input or from a given set of devices.
 */
using System.Collections.Generic;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter
{
    public interface IScanResultsFactory
    {
        IScanResults Create();
        IScanResults Create(IEnumerable<IDevice> devices);
    }
}
