/*
 * Abstracts building device references from nodes, with an overload that overrides the node's
 * address and netmask.
 */
using System.Net;

using DorroZa.Services;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Models.Extensions
{
    public interface IDeviceReferenceFactory
    {
        IDeviceReference Create(IDeviceNode deviceNode);
        IDeviceReference Create(IDeviceNode deviceNode, IPAddress overrideAddress, IPAddress overrideNetmask);
    }
}
