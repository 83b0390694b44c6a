using System.Net;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Commands.Talrono
{
    /// <summary>
    /// Talrono setup takes only the IP address and netmask.
    /// </summary>
    public interface IBasicSetupCommandFactory
    {
        IBasicSetupCommand Create(IDeviceNode targetObject, IPAddress ip, IPAddress netmask);
    }
}
