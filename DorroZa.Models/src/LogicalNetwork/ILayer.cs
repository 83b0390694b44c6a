using System;

namespace DorroZa.Models.LogicalNetwork
{
    public interface ILayer : IAbstractLayer
    {
        /// <summary>
        /// Layers are tied to layer nodes somewhere in their parent layer.
        /// </summary>
        ILayerNode LayerNode { get; }
        /// <summary>
        /// The root at the top of this layer's parent chain.
        /// </summary>
        IRootLayer RootLayer { get; }

        string Name { get; set; }
        /// <summary>
        /// Raised with the layer and its new name.
        /// </summary>
        event Action<ILayer, string> NameChanged;
    }
}
