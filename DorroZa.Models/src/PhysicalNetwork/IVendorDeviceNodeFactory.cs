/*
 * Creates vendor device nodes in a network from their ports, with or without a supplied Guid.
 */
using System;
using System.Collections.Generic;

namespace DorroZa.Models.PhysicalNetwork
{
    public interface IVendorDeviceNodeFactory
    {
        IVendorDeviceNode Create(INetwork network, IEnumerable<IVendorPort> ports);

        IVendorDeviceNode Create(Guid id, INetwork network, IEnumerable<IVendorPort> ports);
    }
}
