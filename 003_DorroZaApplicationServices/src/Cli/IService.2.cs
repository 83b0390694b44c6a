using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.Cli
{
    /// <summary>
    /// Runs a command line script on many devices.
    /// </summary>
    public interface IService
    {
        /// <summary>
        /// When runInTopologyOrder is set, devices run in network order; the callback receives each
        /// device's output.
        /// </summary>
        Task ExecuteScript(INetwork network, 
            IEnumerable<IVendorDeviceNode> devices, 
            string script, 
            bool runInTopologyOrder, 
            Action<IVendorDeviceNode, string> resultCallback);
    }
}
