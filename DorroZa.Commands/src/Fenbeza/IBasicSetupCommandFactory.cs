/*
 * Contract for building a Fenbeza basic setup command from a device's new address, netmask,
 * hostname, location and gateway.
 */
using System.Net;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Commands.Fenbeza
{
    public interface IBasicSetupCommandFactory
    {
        IBasicSetupCommand Create(IDeviceNode targetObject, IPAddress address, IPAddress netmask, string hostname, string location, IPAddress gateway);
    }
}
