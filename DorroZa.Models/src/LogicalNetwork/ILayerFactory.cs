/*
 * Builds either the root layer for a physical network or a child layer from a parent layer, its
 * nodes and a cache.
 */
using System.Collections.Generic;
using System.Windows;
using Common = DorroZa.Common;
using PhysicalNetwork = DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Models.LogicalNetwork
{
    public interface ILayerFactory
    {
        IRootLayer Create(PhysicalNetwork.INetwork network);
        ILayer Create(IAbstractLayer parentLayer, IEnumerable<INode> childNodes, ICache cache);
    }
}
