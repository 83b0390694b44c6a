/*
 * Provides the node that stands for a nested layer inside its parent layer, keeping the node's
 * parent and the wrapped layer's parent in step.
 */
using System;
using System.Collections.Generic;

namespace DorroZa.Models.LogicalNetwork
{
    //This is the mirror node you see on the outer side, containing the underlying layer
    public class LayerNode : Node, ILayerNode
    {
        public LayerNode(IAbstractLayer parentLayer, ILayer thisLayer, IEnumerable<Func<INode, Object>> attachedObjectConstructors)
            : base(parentLayer, attachedObjectConstructors)
        {
            if (thisLayer == null)
            {
                throw new ArgumentNullException("thisLayer");
            }

            Layer = thisLayer;
        }

        public ILayer Layer { get; }

        public override IAbstractLayer Parent
        {
            get
            {
                return base.Parent;
            }
            // Setting the parent also re-parents the wrapped layer, so moving this node moves the
            // layer with it, and a null parent detaches both.
            set
            {
                base.Parent = value;
                Layer.Parent = value;
            }
        }
    }
}
