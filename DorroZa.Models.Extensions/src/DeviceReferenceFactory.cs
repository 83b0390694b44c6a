/*
 * Implements IDeviceReferenceFactory by wrapping each device node in a new DeviceReference, using
 * either the node's own address and netmask or caller-supplied overrides.
 */
using System.Net;

using DorroZa.Services;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Models.Extensions
{
    public class DeviceReferenceFactory : IDeviceReferenceFactory
    {
        public IDeviceReference Create(IDeviceNode deviceNode)
        {
            return new DeviceReference(deviceNode);
        }

        public IDeviceReference Create(IDeviceNode deviceNode, IPAddress overrideAddress, IPAddress overrideNetmask)
        {
            return new DeviceReference(deviceNode, overrideAddress, overrideNetmask);
        }
    }
}
