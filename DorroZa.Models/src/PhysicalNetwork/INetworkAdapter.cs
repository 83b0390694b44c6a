/*
 * A local network adapter with a name, a description, a MAC address and any number of CIDR
 * addresses.
 */
using System.Collections.Generic;
using Common = DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{
    public interface INetworkAdapter
    {
        IEnumerable<Common.CidrAddress> CidrAddresses { get; }

        Common.MacAddress MacAddress { get; }

        string Name { get; }

        string Description { get; }
    }
}
