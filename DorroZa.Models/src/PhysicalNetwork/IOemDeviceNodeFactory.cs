/*
 * Creates OEM device nodes in a network from their ports, with or without a supplied Guid.
 */
using System;
using System.Collections.Generic;

namespace DorroZa.Models.PhysicalNetwork
{
    public interface IOemDeviceNodeFactory
    {
        IOemDeviceNode Create(INetwork network, IEnumerable<IOemPort> ports);

        IOemDeviceNode Create(Guid id, INetwork network, IEnumerable<IOemPort> ports);
    }
}
