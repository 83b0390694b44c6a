/*
 * Creates the node that stands for a given layer inside its parent layer.
 */
using Common = DorroZa.Common;

namespace DorroZa.Models.LogicalNetwork
{
    public interface ILayerNodeFactory
    {
        ILayerNode Create(IAbstractLayer parentLayer, ILayer thisLayer);
    }
}
