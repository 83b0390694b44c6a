/*
 * Contract for running one CLI script on many vendor devices and reporting each device's text
 * result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.Cli
{
    public interface IService
    {
        Task ExecuteScript(INetwork network, IEnumerable<IVendorDeviceNode> devices, string script,
            bool runInTopologyOrder, System.Action<IVendorDeviceNode, string> resultCallback);
    }
}
