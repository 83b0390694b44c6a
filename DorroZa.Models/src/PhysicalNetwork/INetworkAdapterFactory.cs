/*
 * Builds a network adapter from its CIDR addresses, name, description and MAC address, in that
 * parameter order.
 */
using System.Collections.Generic;
using Common = DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{
    public interface INetworkAdapterFactory
    {
        INetworkAdapter Create(IEnumerable<Common.CidrAddress> addresses,
            string name,
            string description,
            Common.MacAddress macAddress);
    }
}
