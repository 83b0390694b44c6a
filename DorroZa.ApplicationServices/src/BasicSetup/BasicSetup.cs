/*
 * Declares the basic setup parameter kinds and a service that applies, within a network, a map
 * from parameter to untyped value for each device node.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.BasicSetup
{
    public enum Parameter
    {
        Address,
        Netmask,
        Hostname,
        Location,
        DefaultGateway
    }

    public interface IService
    {
        Task Set(INetwork network, IDictionary<IDeviceNode, IDictionary<Parameter, object>> devicesAndParameters);
    }
}
