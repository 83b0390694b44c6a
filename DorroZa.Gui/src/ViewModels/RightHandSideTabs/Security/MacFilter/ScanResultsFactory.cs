/*
 * Creates ScanResults either empty or filled from the given devices, which must not be null.
 */
using System.Collections.Generic;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter
{
    public class ScanResultsFactory : IScanResultsFactory
    {
        public IScanResults Create()
        {
            return new ScanResults();
        }

        public IScanResults Create(IEnumerable<IDevice> devices)
        {
            return new ScanResults(devices);
        }
    }
}
