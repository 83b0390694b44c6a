/*
 * Provides the common base for logical nodes: a parent layer and a position whose changes mark the
 * owning project dirty and raise PositionChanged. The project is found by walking Parent links up
 * to the root layer. A position change therefore requires the node to be inside a tree that ends
 * at a root layer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using DorroZa.Common;

namespace DorroZa.Models.LogicalNetwork
{
    //This class represents a node in the logical network
    //it can be a device or a layer
    public abstract class Node : AttachedObjectBinder<INode>, INode
    {
        private IAbstractLayer m_parent;
        private Point m_position;

        protected Node(IAbstractLayer parent, IEnumerable<Func<INode, Object>> attachedObjectConstructors)
            : base(attachedObjectConstructors)
        {
            m_parent = parent;
        }

        /// <summary>
        /// Virtual so LayerNode can keep its wrapped layer's parent in step; setting it raises no
        /// event and does not mark the project dirty.
        /// </summary>
        public virtual IAbstractLayer Parent
        {
            get { return m_parent; }
            set { m_parent = value; }
        }

        public Point Position
        {
            get { return m_position; }
            set
            {
                // Assigning an equal point returns early, so there is no dirty flag and no event.
                if (m_position == value)
                {
                    return;
                }
                m_position = value;
                // The project is marked dirty before PositionChanged fires.
                MakeDirty();
                if (PositionChanged == null)
                {
                    return;
                }
                PositionChanged(this, value);
            }
        }

        public event Action<INode, Point> PositionChanged;

        private IProject Project
        {
            get
            {
                IAbstractLayer abstractLayer = Parent;
                while (!(abstractLayer is IRootLayer))
                {
                    abstractLayer = abstractLayer.Parent;
                }

                //If a class has the rootlayer it knows physical model based on that
                return ((IRootLayer)abstractLayer).PhysicalNetworkModel.Project;
            }
        }

        private void MakeDirty()
        {
            Project.IsDirty = true;
        }
    }
}
