/*
 * A logical-layer node that stands for one physical network node. The constructor hands the parent
 * and the attached-object constructors to Node, rejects a null physical model, then stores the
 * model and copies its position. Assigning a different instance to Model raises ModelChanged with
 * the node, the old model and the new model, while reassigning the same instance does nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using JetBrains.Annotations;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Models.LogicalNetwork
{
    public class DeviceNode : Node, IDeviceNode
    {
        private INetworkNode m_physicalModel;

        public DeviceNode(
            [NotNull] IAbstractLayer parent,
            [NotNull] INetworkNode physicalModel,
            [NotNull] IEnumerable<Func<INode, object>> attachedObjectConstructors
        )
            : base(parent, attachedObjectConstructors)
        {
            if (physicalModel == null) throw new ArgumentNullException(nameof(physicalModel));

            // No handler can be subscribed yet, so this first assignment raises nothing.
            Model = physicalModel;
            Position = physicalModel.Position;
        }

        #region Implementation of IDeviceNode

        public INetworkNode Model
        {
            get { return m_physicalModel; }
            set
            {
                if (ReferenceEquals(m_physicalModel, value)) return;

                var previousValue = m_physicalModel;
                m_physicalModel = value;

                ModelChanged?.Invoke(this, previousValue, value);
            }
        }

        public event Action<IDeviceNode, INetworkNode, INetworkNode> ModelChanged;

        #endregion
    }
}
