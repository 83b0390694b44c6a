/*
 * Creates logical device nodes and asks the injected constructors factory for attached-object
 * constructors on every call.
 */
using System;
using JetBrains.Annotations;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Models.LogicalNetwork
{
    public class DeviceNodeFactory : IDeviceNodeFactory
    {
        [NotNull] private readonly IAttachedObjectConstructorsFactory m_attachedObjectConstructorsFactory;

        /// <summary>
        /// A null factory is rejected here, so Create never has to check it.
        /// </summary>
        public DeviceNodeFactory([NotNull] IAttachedObjectConstructorsFactory attachedObjectConstructorsFactory)
        {
            if (attachedObjectConstructorsFactory == null)
                throw new ArgumentNullException(nameof(attachedObjectConstructorsFactory));

            m_attachedObjectConstructorsFactory = attachedObjectConstructorsFactory;
        }

        #region Implementation of IDeviceNodeFactory

        public IDeviceNode Create(IAbstractLayer parent, INetworkNode networkNode)
        {
            // A null networkNode makes the DeviceNode constructor throw ArgumentNullException.
            return new DeviceNode(parent, networkNode, m_attachedObjectConstructorsFactory.Create());
        }

        #endregion
    }
}
