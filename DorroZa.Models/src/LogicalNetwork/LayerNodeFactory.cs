/*
 * Creates layer nodes, asking its attached-object constructors factory for a fresh set of
 * constructors for every node.
 */
using System;

namespace DorroZa.Models.LogicalNetwork
{
    public class LayerNodeFactory : ILayerNodeFactory
    {
        private readonly IAttachedObjectConstructorsFactory m_attachedObjectConstructorsFactory;

        public LayerNodeFactory(IAttachedObjectConstructorsFactory attachedObjectConstructorsFactory)
        {
            if (attachedObjectConstructorsFactory == null)
            {
                throw new ArgumentNullException("attachedObjectConstructorsFactory");
            }
            m_attachedObjectConstructorsFactory = attachedObjectConstructorsFactory;
        }

        public ILayerNode Create(IAbstractLayer parentLayer, ILayer thisLayer)
        {
            // The LayerNode constructor throws ArgumentNullException when thisLayer is null.
            return new LayerNode(parentLayer, thisLayer, m_attachedObjectConstructorsFactory.Create());
        }
    }
}
