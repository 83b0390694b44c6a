using System.Collections.Generic;
using System.Threading.Tasks;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.BasicSetup
{
    /// <summary>
    /// Applies address, netmask and related settings to each device, then refreshes SNMP data for
    /// the network.
    /// </summary>
    public interface IService
    {
        Task Set(INetwork network, IDictionary<IDeviceNode, IDictionary<Parameter, object>> devicesAndParameters);
    }
}
