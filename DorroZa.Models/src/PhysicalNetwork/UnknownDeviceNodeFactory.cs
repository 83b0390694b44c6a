/*
 * Creates unknown device nodes, either with a new id drawn from the GUID provider or with an id
 * the caller passes in. Each call gets a fresh set of attached-object constructors from its
 * factory, and every node receives the one vendor held here. All three dependencies are checked
 * for null in the constructor, so a missing one fails when the factory is built rather than when
 * Create runs.
 */
using System;
using System.Collections.Generic;

using DorroZa.Common;

using VendorBranding;

namespace DorroZa.Models.PhysicalNetwork
{

    #region Classes

    public class UnknownDeviceNodeFactory : IUnknownDeviceNodeFactory
    {
        #region Fields
        private readonly IGuidProvider m_guidProvider;
        private readonly IAttachedObjectConstructorsFactory m_attachedObjectConstructorsFactory;
        private readonly IVendor m_vendor;
        #endregion
        #region Constructors
        public UnknownDeviceNodeFactory(IGuidProvider guidProvider, IAttachedObjectConstructorsFactory attachedObjectConstructorsFactory, IVendor vendor)
        {
            if (guidProvider == null)
            {
                throw new ArgumentNullException(nameof(guidProvider));
            }

            if (attachedObjectConstructorsFactory == null)
            {
                throw new ArgumentNullException(nameof(attachedObjectConstructorsFactory));
            }

            if (vendor == null)
            {
                throw new ArgumentNullException(nameof(vendor));
            }

            m_guidProvider = guidProvider;
            m_attachedObjectConstructorsFactory = attachedObjectConstructorsFactory;
            m_vendor = vendor;
        }
        #endregion
        #region Methods

        public IUnknownDeviceNode Create(INetwork network, IEnumerable<IUnknownPort> ports)
        {
            // Draws a new id per call; the network and ports are not checked here.
            return new UnknownDeviceNode(m_guidProvider.NewGuid(), network, ports, m_attachedObjectConstructorsFactory.Create(), m_vendor);
        }

        public IUnknownDeviceNode Create(Guid id, INetwork network, IEnumerable<IUnknownPort> ports)
        {
            // Uses the given id unchanged, so callers that restore saved nodes control identity.
            return new UnknownDeviceNode(id, network, ports, m_attachedObjectConstructorsFactory.Create(), m_vendor);
        }
        #endregion

    }

    #endregion

}
