/*
 * A node placed in a parent layer that stands for a whole nested layer.
 */
using Common = DorroZa.Common;

namespace DorroZa.Models.LogicalNetwork
{
    public interface ILayerNode : INode, Common.IAttachedObjectBinder
    {
        ILayer Layer { get; }
    }
}
