/*
 * Supplies the constructors for the objects attached to each physical network node.
 */
using System;
using System.Collections.Generic;

namespace DorroZa.Models.PhysicalNetwork
{
    public interface IAttachedObjectConstructorsFactory
    {
        IEnumerable<Func<INetworkNode, object>> Create();
    }
}
