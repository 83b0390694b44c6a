/*
 * Creates logical networks that all build their root layers with the one layer factory given here;
 * the Network constructor validates the name and physical network.
 */
using System;

namespace DorroZa.Models.LogicalNetwork
{
    public class NetworkFactory : INetworkFactory
    {
        private readonly ILayerFactory m_layerFactory;

        public NetworkFactory(ILayerFactory layerFactory)
        {
            if (layerFactory == null)
            {
                throw new ArgumentNullException("layerFactory");
            }
            m_layerFactory = layerFactory;
        }

        public INetwork Create(string name, Models.PhysicalNetwork.INetwork physicalNetwork)
        {
            return new Network(name, physicalNetwork, m_layerFactory);
        }
    }
}
