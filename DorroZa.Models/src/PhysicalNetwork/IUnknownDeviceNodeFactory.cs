/*
 * Creates unknown device nodes in a network from their ports, with or without a supplied Guid.
 */
using System;
using System.Collections.Generic;

namespace DorroZa.Models.PhysicalNetwork
{
    public interface IUnknownDeviceNodeFactory
    {
        IUnknownDeviceNode Create(INetwork network, IEnumerable<IUnknownPort> ports);

        IUnknownDeviceNode Create(Guid id, INetwork network, IEnumerable<IUnknownPort> ports);
    }
}
