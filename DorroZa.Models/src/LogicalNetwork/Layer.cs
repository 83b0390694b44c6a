/*
 * Represents a nested layer that sits under a parent layer and keeps a reference to the root layer
 * of its tree. Its name raises NameChanged only when it actually changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroZa.Models.LogicalNetwork
{
    public class Layer : AbstractLayer, ILayer
    {
        private string m_name;

        public Layer(IAbstractLayer parent, IEnumerable<INode> childNodes, IConnectionFactory connectionFactory, IDeviceNodeFactory deviceNodeFactory, ILayerFactory layerFactory, ILayerNodeFactory layerNodeFactory, ICache cache)
            : base(parent, childNodes, connectionFactory, deviceNodeFactory, layerFactory, layerNodeFactory, cache)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            var roolayer = parent as IRootLayer;
            // A root parent is used directly; otherwise the parent must be an ILayer and its root
            // is inherited, so all nested layers of one tree share one root.
            RootLayer = roolayer ?? ((ILayer)parent).RootLayer;
        }

        /// <summary>
        /// Single throws unless exactly one layer node in the parent wraps this layer.
        /// </summary>
        public ILayerNode LayerNode => Parent.Nodes.OfType<ILayerNode>().Single(n => n.Layer == this);

        public IRootLayer RootLayer { get; }

        public string Name
        {
            get { return m_name; }
            set
            {
                // Assigning the current name returns early, so no event fires.
                if (m_name == value)
                {
                    return;
                }

                m_name = value;
                if (NameChanged == null)
                {
                    return;
                }
                NameChanged(this, value);
            }
        }

        public event Action<ILayer, string> NameChanged;
    }
}
