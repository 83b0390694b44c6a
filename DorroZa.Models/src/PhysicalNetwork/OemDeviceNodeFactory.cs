/*
 * Creates OEM device nodes, either with a fresh id from the GUID provider or with an id the caller
 * supplies. Both overloads ask the attached-object constructors factory for a new set on each
 * call. Every node gets the single vendor given at construction. The constructor rejects any null
 * dependency, so Create cannot pass one on.
 */
using System;
using System.Collections.Generic;

using DorroZa.Common;

using VendorBranding;

namespace DorroZa.Models.PhysicalNetwork
{

    #region Classes

    public class OemDeviceNodeFactory : IOemDeviceNodeFactory
    {
        #region Fields

        private readonly IGuidProvider m_guidProvider;
        private readonly IAttachedObjectConstructorsFactory m_attachedObjectConstructorsFactory;
        private readonly IVendor m_vendor;

        #endregion
        #region Public Constructors

        public OemDeviceNodeFactory(IGuidProvider guidProvider, IAttachedObjectConstructorsFactory attachedObjectConstructorsFactory, IVendor vendor)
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

        #region Public Methods

        public IOemDeviceNode Create(INetwork network, IEnumerable<IOemPort> ports)
        {
            // Asks the provider for a new id on each call; the network and ports are passed
            // through without checks.
            return new OemDeviceNode(m_guidProvider.NewGuid(), network, ports, m_attachedObjectConstructorsFactory.Create(),
                m_vendor);
        }

        public IOemDeviceNode Create(Guid id, INetwork network, IEnumerable<IOemPort> ports)
        {
            // The caller's id is taken as given, so passing the same id twice yields two nodes
            // that share it.
            return new OemDeviceNode(id, network, ports, m_attachedObjectConstructorsFactory.Create(), m_vendor);
        }

        #endregion

    }

    #endregion

}
