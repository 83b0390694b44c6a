/*
 * Creates vendor device nodes either with a fresh id from the GUID provider or with an id supplied
 * by the caller. Both overloads obtain a new set of attached-object constructors per call and pass
 * along the vendor stored at construction. Because the constructor throws on any null dependency,
 * Create never hands a null provider, factory or vendor to VendorDeviceNode.
 */
using System;
using System.Collections.Generic;

using DorroZa.Common;

using VendorBranding;

namespace DorroZa.Models.PhysicalNetwork
{

    #region Classes

    public class VendorDeviceNodeFactory : IVendorDeviceNodeFactory
    {
        #region Fields
        private readonly IGuidProvider m_guidProvider;
        private readonly IAttachedObjectConstructorsFactory m_attachedObjectConstructorsFactory;
        private readonly IVendor m_vendor;
        #endregion
        #region Public Constructors
        public VendorDeviceNodeFactory(IGuidProvider guidProvider, IAttachedObjectConstructorsFactory attachedObjectConstructorsFactory, IVendor vendor)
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

        public IVendorDeviceNode Create(INetwork network, IEnumerable<IVendorPort> ports)
        {
            // A new id is requested on every call; the network and ports are passed on without
            // checks.
            return new VendorDeviceNode(m_guidProvider.NewGuid(), network, ports, m_attachedObjectConstructorsFactory.Create(), m_vendor);
        }

        public IVendorDeviceNode Create(Guid id, INetwork network, IEnumerable<IVendorPort> ports)
        {
            // The id is taken as given, so passing the same id twice produces nodes that share it.
            return new VendorDeviceNode(id, network, ports, m_attachedObjectConstructorsFactory.Create(), m_vendor);
        }

        #endregion


    }

    #endregion

}
