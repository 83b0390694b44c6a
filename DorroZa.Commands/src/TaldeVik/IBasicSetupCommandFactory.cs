using System.Net;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Commands.TaldeVik
{
    /// <summary>
    /// TaldeVik setup takes a hostname, location and gateway in addition to the IP address and netmask.
    /// </summary>
    public interface IBasicSetupCommandFactory
    {
        IBasicSetupCommand Create(IDeviceNode targetObject, IPAddress ip, IPAddress netmask, string hostname, string location, IPAddress gateway);
    }
}
