/*
 * Builds an IP-config details command that targets one device node.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Commands
{
    public interface IIpConfigGetDetailsCommandFactory
    {
        IIpConfigGetDetailsCommand Create(IDeviceNode targetObject);
    }
}
