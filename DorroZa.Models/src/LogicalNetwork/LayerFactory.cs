/*
 * Builds root and nested layers with one fixed set of node and connection factories. It passes
 * itself as the layer factory, so any layer it builds can create further nested layers.
 */
using System;
using System.Collections.Generic;

namespace DorroZa.Models.LogicalNetwork
{
    public class LayerFactory : ILayerFactory
    {
        private readonly IDeviceNodeFactory m_deviceNodeFactory;
        private readonly IConnectionFactory m_connectionFactory;
        private readonly ILayerNodeFactory m_layerNodeFactory;

        public LayerFactory(IDeviceNodeFactory deviceNodeFactory, IConnectionFactory connectionFactory, ILayerNodeFactory layerNodeFactory)
        {
            if (deviceNodeFactory == null)
            {
                throw new ArgumentNullException("deviceNodeFactory");
            }
            if (connectionFactory == null)
            {
                throw new ArgumentNullException("connectionFactory");
            }
            if (layerNodeFactory == null)
            {
                throw new ArgumentNullException("layerNodeFactory");
            }
            m_deviceNodeFactory = deviceNodeFactory;
            m_connectionFactory = connectionFactory;
            m_layerNodeFactory = layerNodeFactory;
        }

        public IRootLayer Create(Models.PhysicalNetwork.INetwork network)
        {
            // Each root layer gets a fresh Cache, so two roots built here never share a cache.
            return new RootLayer(network, m_connectionFactory, m_deviceNodeFactory, this, m_layerNodeFactory, new Cache());
        }

        public ILayer Create(IAbstractLayer parentLayer, IEnumerable<INode> childNodes, ICache cache)
        {
            // Nested layers receive the caller's cache, so a whole tree shares the cache its root
            // was given.
            return new Layer(parentLayer, childNodes, m_connectionFactory, m_deviceNodeFactory, this, m_layerNodeFactory, cache);
        }
    }
}
